// Stand-in for the Newgrounds.io client (NGIO), a sign-in service: no network. Init does nothing,
// the connection status is always "ready", and there is no user unless a test's own call sets
// one; nothing here signs anyone in.
using System;
using System.Collections;
using System.Collections.Generic;

public static class NGIO
{
    public sealed class User
    {
        public string name;
    }

    public static User user { get; internal set; }
    public static bool hasUser => user != null;

    public static void Init(string appId, string aesKey, Dictionary<string, object> options) { }

    public static IEnumerator GetConnectionStatus(Action<string> callback)
    {
        callback("ready");
        yield break;
    }
}
