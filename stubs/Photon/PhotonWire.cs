// Stand-in for the Photon PUN classic client's transport: one TCP connection to the loopback relay
// (stubs/Server/PhotonRelay.cs). Messages are JSON objects, one per line. A background thread reads lines
// into a queue; PhotonNetwork drains it on the main thread at the start of each frame. Values of RPCs and
// streams travel as [tag, value] pairs so that each comes back as the type it was sent as.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;

internal sealed class PhotonWire
{
    // Queue items: a parsed message, or a marker made by the reader thread ("op" = "$up", "$fail", "$lost").
    public readonly ConcurrentQueue<JsonObject> Inbox = new ConcurrentQueue<JsonObject>();

    readonly object sendLock = new object();
    TcpClient tcp;
    NetworkStream stream;
    volatile bool closed;

    public PhotonWire(string host, int port)
    {
        new Thread(() => Run(host, port)) { IsBackground = true, Name = "Photon client" }.Start();
    }

    void Run(string host, int port)
    {
        try
        {
            var client = new TcpClient();
            client.NoDelay = true;
            client.Connect(host, port);
            lock (sendLock)
            {
                if (closed)
                {
                    client.Close();
                    return;
                }
                tcp = client;
                stream = client.GetStream();
            }
        }
        catch (Exception e)
        {
            Inbox.Enqueue(new JsonObject { ["op"] = "$fail", ["error"] = e.Message });
            return;
        }
        Inbox.Enqueue(new JsonObject { ["op"] = "$up" });
        try
        {
            var reader = new StreamReader(stream, new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length > 0 && JsonNode.Parse(line) is JsonObject msg)
                {
                    Inbox.Enqueue(msg);
                }
            }
        }
        catch (Exception)
        {
            // dropped; reported below
        }
        if (!closed)
        {
            Inbox.Enqueue(new JsonObject { ["op"] = "$lost" });
        }
    }

    public void Send(JsonObject msg)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(msg.ToJsonString() + "\n");
        lock (sendLock)
        {
            if (stream == null || closed)
            {
                return;
            }
            try
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // the reader thread notices the broken connection
            }
        }
    }

    public void Close()
    {
        lock (sendLock)
        {
            closed = true;
            if (tcp != null)
            {
                tcp.Close();
            }
        }
    }

    // ---- values ----

    public static JsonArray Encode(object[] values)
    {
        var array = new JsonArray();
        if (values != null)
        {
            foreach (object v in values)
            {
                array.Add(Encode(v));
            }
        }
        return array;
    }

    public static object[] Decode(JsonNode node)
    {
        var array = node as JsonArray;
        if (array == null)
        {
            return new object[0];
        }
        var values = new object[array.Count];
        for (int i = 0; i < values.Length; i++)
        {
            values[i] = DecodeOne(array[i] as JsonArray);
        }
        return values;
    }

    static JsonArray Tagged(string tag, JsonNode value)
    {
        return new JsonArray(JsonValue.Create(tag), value);
    }

    static JsonNode Floats(params float[] f)
    {
        var a = new JsonArray();
        foreach (float x in f)
        {
            a.Add(Num(x));
        }
        return a;
    }

    // NaN and infinities are not JSON numbers: they go as text.
    static JsonNode Num(double x)
    {
        return double.IsFinite(x) ? JsonValue.Create(x) : JsonValue.Create(x.ToString("R", CultureInfo.InvariantCulture));
    }

    static JsonNode Num(float x)
    {
        return float.IsFinite(x) ? JsonValue.Create(x) : JsonValue.Create(x.ToString("R", CultureInfo.InvariantCulture));
    }

    static double Dbl(JsonNode n)
    {
        var v = n.AsValue();
        return v.TryGetValue(out string s) ? double.Parse(s, CultureInfo.InvariantCulture) : v.GetValue<double>();
    }

    static float Flt(JsonNode n)
    {
        var v = n.AsValue();
        return v.TryGetValue(out string s) ? float.Parse(s, CultureInfo.InvariantCulture) : v.GetValue<float>();
    }

    static JsonArray Encode(object v)
    {
        switch (v)
        {
            case null: return new JsonArray(JsonValue.Create("n"));
            case int i: return Tagged("i", JsonValue.Create(i));
            case float f: return Tagged("f", Num(f));
            case bool b: return Tagged("b", JsonValue.Create(b));
            case string s: return Tagged("s", JsonValue.Create(s));
            case long l: return Tagged("l", JsonValue.Create(l));
            case double d: return Tagged("d", Num(d));
            case byte y: return Tagged("y", JsonValue.Create(y));
            case Vector3 p: return Tagged("v3", Floats(p.x, p.y, p.z));
            case Quaternion q: return Tagged("q", Floats(q.x, q.y, q.z, q.w));
            // Photon's own serialization also carries short values, arrays, Hashtables, Vector2
            // and registered custom types; here any other type arrives at the receiver as its
            // ToString text, after an error log on the sender.
            default:
                Debug.LogError("Photon: cannot send a value of type " + v.GetType().Name + "; sent as text");
                return Tagged("s", JsonValue.Create(v.ToString()));
        }
    }

    static object DecodeOne(JsonArray t)
    {
        if (t == null || t.Count == 0)
        {
            return null;
        }
        JsonNode v = t.Count > 1 ? t[1] : null;
        switch ((string)t[0])
        {
            case "i": return v.GetValue<int>();
            case "f": return Flt(v);
            case "b": return v.GetValue<bool>();
            case "s": return v.GetValue<string>();
            case "l": return v.GetValue<long>();
            case "d": return Dbl(v);
            case "y": return v.GetValue<byte>();
            case "v3": return new Vector3(Flt(v[0]), Flt(v[1]), Flt(v[2]));
            case "q": return new Quaternion(Flt(v[0]), Flt(v[1]), Flt(v[2]), Flt(v[3]));
            default: return null;
        }
    }
}
