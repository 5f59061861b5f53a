// Replacement for the remote account-opening service (the setting 193363000, myServiceUrl),
// which can't be had here. It takes the form that SendOpenAccountRequest posts and answers
// from what it received: responseCode "200" with the CNIC it registered when a_VISA_CNIC and
// a_VISA_FULL_NAME are filled, else a refusal whose errorDescription names the missing field.
// Usage: mono AccountService.exe [prefix], the prefix http://127.0.0.1:5020/ by default.
namespace AccountService
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web;
    using Newtonsoft.Json;

    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:5020/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Console.WriteLine(body);
                byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Answer(HttpUtility.ParseQueryString(body))));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private static object Answer(NameValueCollection form)
        {
            foreach (string field in new[] { "a_VISA_CNIC", "a_VISA_FULL_NAME" })
            {
                if (string.IsNullOrEmpty(form[field]))
                {
                    return new { response = "", responseCode = "201", errorDescription = field + " is missing" };
                }
            }
            return new { response = form["a_VISA_CNIC"], responseCode = "200", errorDescription = "" };
        }
    }
}
