// Stand-in hosts: one HttpListener on 127.0.0.1:8081 answering the remote services that the program reaches
// through its settings (payment gateways, e-invoice, recharge, WeChat/DingTalk APIs). Each service is a static
// method marked [Route("/path")] in a file of its own; each answer is computed from the request. A gateway
// says an order is paid only after a test has marked it so with POST /test/paid?order=<id> (&fee=<amount in
// fen>, for a gateway that reports the amount).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Hosts
{
    public static class Program
    {
        public static string KeysDir;
        private static readonly ConcurrentDictionary<string, string> PaidOrders = new ConcurrentDictionary<string, string>();
        private static Dictionary<string, MethodInfo> routes;

        public static void Main(string[] args)
        {
            KeysDir = args[0];
            routes = typeof(Program).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Where(m => m.GetCustomAttribute<RouteAttribute>() != null)
                .ToDictionary(m => m.GetCustomAttribute<RouteAttribute>().Path, StringComparer.OrdinalIgnoreCase);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8081/");
            listener.Start();
            Console.WriteLine("stand-in hosts on http://127.0.0.1:8081/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { Answer(context); }
                    catch (Exception ex) { Console.WriteLine(ex.Message); }
                });
            }
        }

        /// <summary>The text of a key file in stubs/keys.</summary>
        public static string Key(string name)
        {
            return File.ReadAllText(Path.Combine(KeysDir, name)).Trim();
        }

        /// <summary>MD5 of UTF-8 text, as lower-case hex.</summary>
        public static string Md5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        public static bool IsPaid(string order)
        {
            return order != null && PaidOrders.ContainsKey(order);
        }

        /// <summary>The amount in fen the test gave when it marked the order paid, or "".</summary>
        public static string PaidFee(string order)
        {
            return PaidOrders.TryGetValue(order, out string fee) ? fee : "";
        }

        [Route("/test/paid")]
        public static Reply MarkPaid(Call call)
        {
            PaidOrders[call.Query["order"]] = call.Query["fee"] ?? "";
            return Reply.Text("ok");
        }

        private static void Answer(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                var call = new Call(context.Request);
                reply = routes.TryGetValue(context.Request.Url.AbsolutePath, out MethodInfo handler)
                    ? (Reply)handler.Invoke(null, new object[] { call })
                    : new Reply { Status = 404, Body = "no stand-in at " + context.Request.Url.AbsolutePath };
            }
            catch (Exception ex)
            {
                reply = new Reply { Status = 500, Body = (ex.InnerException ?? ex).ToString() };
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + reply.Status);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            foreach (var header in reply.Headers)
                context.Response.AddHeader(header.Key, header.Value);
            byte[] body = Encoding.UTF8.GetBytes(reply.Body ?? "");
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
