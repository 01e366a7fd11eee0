// Stand-in for the Unity engine: WWW and WWWForm; requests go out for real through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<byte[]> m_Fields = new List<byte[]>();
        private readonly List<string> m_FieldNames = new List<string>();
        private readonly List<string> m_FileNames = new List<string>();
        private readonly List<string> m_Types = new List<string>();
        private readonly byte[] m_Boundary;
        private bool m_ContainsFiles;

        public WWWForm()
        {
            m_Boundary = Encoding.ASCII.GetBytes("--------" + Guid.NewGuid().ToString("N").Substring(0, 32));
        }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }

        public void AddField(string fieldName, string value, Encoding e)
        {
            m_FieldNames.Add(fieldName);
            m_FileNames.Add(null);
            m_Fields.Add(e.GetBytes(value ?? ""));
            m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_ContainsFiles = true;
            bool isPng = contents != null && contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e
                && contents[3] == 0x47 && contents[4] == 0x0d && contents[5] == 0x0a && contents[6] == 0x1a && contents[7] == 0x0a;
            if (fileName == null)
                fileName = fieldName + (isPng ? ".png" : ".dat");
            if (mimeType == null)
                mimeType = isPng ? "image/png" : "application/octet-stream";
            m_FieldNames.Add(fieldName);
            m_FileNames.Add(fileName);
            m_Fields.Add(contents ?? new byte[0]);
            m_Types.Add(mimeType);
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var h = new Dictionary<string, string>();
                if (m_ContainsFiles)
                    h["Content-Type"] = "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(m_Boundary) + "\"";
                else
                    h["Content-Type"] = "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                if (m_ContainsFiles)
                {
                    byte[] dDash = Encoding.ASCII.GetBytes("--");
                    byte[] crlf = Encoding.ASCII.GetBytes("\r\n");
                    for (int i = 0; i < m_FieldNames.Count; i++)
                    {
                        ms.Write(crlf, 0, crlf.Length);
                        ms.Write(dDash, 0, dDash.Length);
                        ms.Write(m_Boundary, 0, m_Boundary.Length);
                        var head = new StringBuilder("\r\nContent-Type: " + m_Types[i] + "\r\n");
                        head.Append("Content-disposition: form-data; name=\"" + m_FieldNames[i] + "\"");
                        if (m_FileNames[i] != null)
                            head.Append("; filename=\"" + m_FileNames[i] + "\"");
                        head.Append("\r\n\r\n");
                        byte[] hb = Encoding.UTF8.GetBytes(head.ToString());
                        ms.Write(hb, 0, hb.Length);
                        ms.Write(m_Fields[i], 0, m_Fields[i].Length);
                    }
                    ms.Write(crlf, 0, crlf.Length);
                    ms.Write(dDash, 0, dDash.Length);
                    ms.Write(m_Boundary, 0, m_Boundary.Length);
                    ms.Write(dDash, 0, dDash.Length);
                    ms.Write(crlf, 0, crlf.Length);
                }
                else
                {
                    for (int i = 0; i < m_FieldNames.Count; i++)
                    {
                        string pair = (i > 0 ? "&" : "") + Uri.EscapeDataString(m_FieldNames[i]) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(m_Fields[i]));
                        byte[] b = Encoding.UTF8.GetBytes(pair);
                        ms.Write(b, 0, b.Length);
                    }
                }
                return ms.ToArray();
            }
        }
    }

    // A request started at construction; it is done when the response has come (or failed).
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly Task<HttpResult> m_Task;

        public WWW(string url) { m_Task = HttpTransport.Send("GET", url, null, null); }

        public WWW(string url, WWWForm form)
        {
            m_Task = HttpTransport.Send("POST", url, form.data, form.headers);
        }

        private HttpResult Result { get { return m_Task.IsCompleted ? m_Task.Result : null; } }

        public bool isDone { get { return m_Task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }

        public string error
        {
            get
            {
                HttpResult r = Result;
                if (r == null)
                    return null;
                return r.error;
            }
        }

        public byte[] bytes
        {
            get
            {
                HttpResult r = Result;
                return r != null && r.data != null ? r.data : new byte[0];
            }
        }

        public string text
        {
            get
            {
                if (!isDone)
                    return "";
                return HttpTransport.DecodeText(bytes, responseHeaders);
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                HttpResult r = Result;
                return r != null ? r.headers : new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, so the request runs on to its end. In Unity,
        /// disposing a WWW aborts the request and frees it.
        /// </summary>
        public void Dispose() { }
    }
}
