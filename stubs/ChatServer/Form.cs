// Stands in for the chat backend the client calls (see README): reads POST form bodies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

// A POST form: urlencoded or multipart/form-data (query string fields too).
public class Form
{
    public Dictionary<string, string> Fields = new Dictionary<string, string>();
    // Every multipart part by name, in order (several may share a name, e.g. "files[]").
    public List<KeyValuePair<string, byte[]>> Parts = new List<KeyValuePair<string, byte[]>>();

    public string this[string key] => Fields.TryGetValue(key, out var v) ? v : null;

    public static Form Read(HttpListenerRequest request)
    {
        var form = new Form();
        foreach (string k in request.QueryString)
        {
            if (k != null) form.Fields[k] = request.QueryString[k];
        }
        byte[] body;
        using (var ms = new MemoryStream())
        {
            request.InputStream.CopyTo(ms);
            body = ms.ToArray();
        }
        string type = request.ContentType ?? "";
        var boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
        if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundary.Success)
        {
            form.ReadMultipart(body, boundary.Groups[1].Value);
        }
        else if (body.Length > 0)
        {
            var q = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body), Encoding.UTF8);
            foreach (string k in q)
            {
                if (k != null) form.Fields[k] = q[k];
            }
        }
        return form;
    }

    void ReadMultipart(byte[] body, string boundary)
    {
        byte[] first = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] next = Encoding.ASCII.GetBytes("\r\n--" + boundary);
        byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        int pos = IndexOf(body, first, 0);
        if (pos < 0) return;
        pos += first.Length;
        while (pos + 2 <= body.Length && !(body[pos] == '-' && body[pos + 1] == '-'))
        {
            int head = IndexOf(body, headEnd, pos);
            if (head < 0) return;
            string headers = Encoding.UTF8.GetString(body, pos, head - pos);
            int start = head + headEnd.Length;
            int end = IndexOf(body, next, start);
            if (end < 0) return;
            var data = new byte[end - start];
            Array.Copy(body, start, data, 0, data.Length);
            var name = Regex.Match(headers, "\\bname=(?:\"([^\"]*)\"|([^;\\s]+))", RegexOptions.IgnoreCase);
            if (name.Success)
            {
                string n = name.Groups[1].Success ? name.Groups[1].Value : name.Groups[2].Value;
                Parts.Add(new KeyValuePair<string, byte[]>(n, data));
                var ctype = Regex.Match(headers, "content-type:\\s*([^\\s;]+)", RegexOptions.IgnoreCase);
                bool file = Regex.IsMatch(headers, "\\bfilename=", RegexOptions.IgnoreCase);
                if (!file && (!ctype.Success || ctype.Groups[1].Value.StartsWith("text/", StringComparison.OrdinalIgnoreCase)))
                {
                    Fields[n] = Encoding.UTF8.GetString(data);
                }
            }
            pos = end + next.Length;
        }
    }

    static int IndexOf(byte[] hay, byte[] needle, int from)
    {
        for (int i = from; i <= hay.Length - needle.Length; i++)
        {
            int j = 0;
            while (j < needle.Length && hay[i + j] == needle[j]) j++;
            if (j == needle.Length) return i;
        }
        return -1;
    }
}
