// Stand-in for the game's web servers (analytics, finishable deals, licence/key/coin servers and
// version files): a loopback HTTP program that answers by path, whatever host the code named.
// HttpListener only takes requests addressed to http://127.0.0.1:<port>/ (the Host header it checks).
// Usage: SolitaireServer [--port N] [--data DIR]   (default port 8931, data ./server-data)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

public static class Program
{
    static string dataDir;

    public static int Main(string[] args)
    {
        int port = 8931;
        dataDir = Path.Combine(Directory.GetCurrentDirectory(), "server-data");
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port")
            {
                port = int.Parse(args[++i]);
            }
            else if (args[i] == "--data")
            {
                dataDir = Path.GetFullPath(args[++i]);
            }
        }
        Directory.CreateDirectory(dataDir);

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        try
        {
            listener.Start();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + e.Message);
            return 1;
        }
        Console.WriteLine("Server stand-in listening on http://127.0.0.1:" + port + "/ data " + dataDir);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status;
            try
            {
                status = Handle(context.Request, context.Response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                status = 500;
                try
                {
                    Answer(context.Response, status, "");
                }
                catch (Exception)
                {
                }
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status);
        }
    }

    static int Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath;
        Dictionary<string, string> form = ReadForm(request);

        switch (path)
        {
            case "/analytics/adddevice.php":
            case "/analytics/addevent.php":
            case "/analytics/addbatch.php":
                StringBuilder line = new StringBuilder(path);
                foreach (KeyValuePair<string, string> field in form)
                {
                    line.Append('\t').Append(Escape(field.Key)).Append('=').Append(Escape(field.Value));
                }
                File.AppendAllText(Path.Combine(dataDir, "analytics.log"), line.ToString() + "\n");
                return Answer(response, 200, "OK");

            case "/Solitaire/registerFinishable.php":
            {
                string game = GameName(form);
                string deal;
                if (game == null || !form.TryGetValue("finishable", out deal) || deal == "")
                {
                    return Answer(response, 400, "game and finishable are required");
                }
                string file = Path.Combine(dataDir, "finishable-" + game + ".txt");
                File.WriteAllText(file + ".tmp", deal);
                File.Move(file + ".tmp", file, true);
                return Answer(response, 200, "OK");
            }

            case "/Solitaire/getFinishable.php":
            {
                string game = GameName(form);
                string file = game == null ? null : Path.Combine(dataDir, "finishable-" + game + ".txt");
                if (file == null || !File.Exists(file))
                {
                    return Answer(response, 404, "");
                }
                return Answer(response, 200, File.ReadAllText(file));
            }

            case "/Solitaire/subscription.php":
            case "/Solitaire/payperplay.php":
            case "/Solitaire/payperplaycharge.php":
            case "/Solitaire/keycheck.php":
                // Always refuses: an empty answer reads as "not registered".
                return Answer(response, 200, "");

            case "/Solitaire/downloads/version.txt":
            case "/Solitaire/downloads/mayorversion.txt":
            {
                // Published only when a file of that name is in the data folder.
                string file = Path.Combine(dataDir, Path.GetFileName(path));
                return File.Exists(file) ? Answer(response, 200, File.ReadAllText(file)) : Answer(response, 404, "");
            }

            default:
                return Answer(response, 404, "");
        }
    }

    static int Answer(HttpListenerResponse response, int status, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        response.StatusCode = status;
        response.ContentType = "text/plain; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
        response.Close();
        return status;
    }

    // Only letters and digits, so the name is safe as part of a file name.
    static string GameName(Dictionary<string, string> form)
    {
        string game;
        if (!form.TryGetValue("game", out game) || game == "")
        {
            return null;
        }
        foreach (char c in game)
        {
            if (!char.IsAsciiLetterOrDigit(c))
            {
                return null;
            }
        }
        return game;
    }

    static string Escape(string s)
    {
        return s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
    }

    static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        if (!request.HasEntityBody)
        {
            return form;
        }
        string body;
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }
        string type = request.ContentType ?? "";

        if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
        {
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
            {
                return form;
            }
            string boundary = "--" + type.Substring(b + 9).Split(';')[0].Trim('"', ' ');
            foreach (string part in body.Split(boundary))
            {
                int headerEnd = part.IndexOf("\r\n\r\n");
                Match name = headerEnd < 0 ? Match.Empty : Regex.Match(part.Substring(0, headerEnd), "[; ]name=\"?([^\";\r\n]*)");
                if (!name.Success)
                {
                    continue;
                }
                string value = part.Substring(headerEnd + 4);
                if (value.EndsWith("\r\n"))
                {
                    value = value.Substring(0, value.Length - 2);
                }
                form[name.Groups[1].Value] = value;
            }
            return form;
        }

        foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            form[name] = value;
        }
        return form;
    }
}
