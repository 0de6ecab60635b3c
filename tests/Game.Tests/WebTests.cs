/*
 * Tests for the HTTP helpers against a local game server host started for each test. They cover
 * Web posts and gets decoded to JsonHash or ScoreItem, server error answers and a stopped server,
 * and JsonHash and MiniJSON round trips. ServerTest starts the host, points Server.Url at it and
 * pins its clock. Pump keeps running Host frames until a reply condition holds, because replies
 * come back asynchronously.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Vellatix;
using Vellatix.Json;
using Xunit;

// Tests that talk to the stand-in game server over real HTTP.
public abstract class ServerTest : GameTest
{
    /// <summary>
    /// Each test gets its own server instance, whose clock is pinned to Day0 in the constructor.
    /// </summary>
    protected readonly GameServerHost Srv = new GameServerHost();
    protected static readonly DateTime Day0 = new DateTime(2040, 1, 1, 12, 0, 0);

    protected ServerTest()
    {
        Srv.Start();
        Server.Url = Srv.Url;
        Srv.Clock = () => Day0;
    }

    public override void Dispose()
    {
        Srv.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Runs frames with a 5 ms sleep until done is true or 10 seconds pass. It then asserts done,
    /// using the last 12 log lines as the failure message.
    /// </summary>
    protected static void Pump(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < 10000)
        {
            Host.Frame();
            Thread.Sleep(5);
        }
        Assert.True(done(), string.Join("\n", Host.Log.TakeLast(12)));
    }

    /// <summary>
    /// The active state is set before AddComponent, so with active false the component goes onto an
    /// already inactive object.
    /// </summary>
    protected static T Make<T>(bool active = true) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    // Gives each named field of c a new child object (or the component of the field's type on it).
    protected static T Fill<T>(T c, string names) where T : Component
    {
        // Names are separated by single spaces, and GetField only finds public fields; an unknown
        // name gives null, and SetValue then fails.
        foreach (var n in names.Split(' '))
        {
            var f = typeof(T).GetField(n);
            var go = new GameObject(n);
            go.transform.parent = c.transform;
            f.SetValue(c, f.FieldType == typeof(GameObject) ? go : (object)go.AddComponent(f.FieldType));
        }
        return c;
    }
}

public class WebTests : ServerTest
{
    /// <summary>
    /// The server Url with any trailing slashes removed.
    /// </summary>
    string Base { get { return Srv.Url.TrimEnd('/'); } }

    [Fact]
    public void Web_posts_and_gets_and_decodes_to_JsonHash_and_ICoding_types()
    {
        var post = new Web(Base, "score");
        // The social id holds a space and an ampersand and the name goes as UTF-8 bytes, so both
        // must survive request encoding.
        post["socialId"] = "a b&c";
        post["name"] = Encoding.UTF8.GetBytes("Bob");
        post["chapter"] = 1;
        post["level"] = 2;
        post["score"] = 300;
        JsonHash posted = null;
        post.Post((JsonHash h) => posted = h);
        Pump(() => posted != null);
        Assert.True(posted.GetBool("result"));

        var get = new Web(Base, "scores");
        // The level "1-2" comes from chapter 1 and level 2. Of the two ids, only "a b&c" has a
        // score, so exactly one entry is expected.
        get["level"] = "1-2";
        get["ids"] = "a b&c,nobody";
        JsonHash list = null;
        get.Get((JsonHash h) => list = h);
        Pump(() => list != null);
        Assert.Equal("Bob", ((JsonHash)list.GetList("result").Cast<object>().Single()).GetString("name"));
        ScoreItem[] items = null;
        // The same Web is reused for a typed get that maps the result list to ScoreItem objects.
        get.Get<ScoreItem>((ScoreItem[] a) => items = a);
        Pump(() => items != null);
        Assert.Equal(("a b&c", 300, "1-2"), (items[0].socialId, items[0].score, items[0].level));
    }

    [Fact]
    public void Failures_skip_the_callback_unless_told_Check_throws_and_server_errors_are_dropped()
    {
        // An empty socialId gets an error answer; the callback must not run, and the error only
        // shows in the log.
        Server.Login("", h => Assert.Fail("error answer reached the caller"));
        Pump(() => Host.Log.Any(l => l.Contains("Server error: missing socialId")));
        // one starts non-null and none null, so the pump ends only when the single get delivers
        // null and the array get an empty array.
        ScoreItem one = new ScoreItem(new JsonHash()); ScoreItem[] none = null;
        new Web(Base, "login").Get<ScoreItem>((ScoreItem s) => one = s);
        new Web(Base, "scores").Get<ScoreItem>((ScoreItem[] a) => none = a);
        Pump(() => one == null && none?.Length == 0);

        // With the server stopped the request fails; by default the callback is skipped and the
        // failure is logged.
        Srv.Dispose();
        var web = new Web(Base, "time");
        int calls = 0;
        web.Get((Web w) => calls++);
        Pump(() => web.isDone);
        Assert.Equal(0, calls);
        Assert.Contains(Host.Log, l => l.Contains("Web error text"));

        // With skipOnError off, the same Web is sent again, the callback runs despite the failure,
        // and Check then throws.
        web.skipOnError = false;
        web.Get((Web w) => calls++);
        Pump(() => calls == 1);
        Assert.Throws<UnityException>(() => web.Check());
    }

    [Fact]
    public void JsonHash_getters_default_and_setters_survive_json()
    {
        var h = new JsonHash();
        // Getters on missing keys return the given defaults, and the object-valued getters return
        // null.
        Assert.Equal(("d", 2.5, 7, true), (h.GetString("s", "d"), h.GetDouble("x", 2.5), h.GetInt("i", 7), h.GetBool("b", true)));
        Assert.Null(h.GetBytes("y") ?? (object)h.GetObject("o") ?? h.GetChild("c"));
        h.Set("bytes", new byte[] { 1, 2, 255 });
        h.Set("v", new Vector3(1, 2.5f, -3));
        h.Set("item", new ScoreItem(new JsonHash { { "score", 3 } }));
        // Passing true to GetChild or GetList creates the missing entry.
        h.GetChild("c", true).Set("n", 4);
        h.GetList("l", true).Add(5);

        var back = JsonHash.FromString(h.ToString());
        Assert.Equal(new byte[] { 1, 2, 255 }, back.GetBytes("bytes"));
        Assert.Equal(new Vector3(1, 2.5f, -3), back.GetVector3("v"));
        Assert.Equal(3, new ScoreItem(back.GetObject("item")).score);
        Assert.Equal(4, back.GetChild("c").GetInt("n"));
        // Numbers come back from JSON as double, so the list entry compares to 5.0.
        Assert.Equal(5.0, back.GetList("l")[0]);
    }

    [Fact]
    public void MiniJSON_round_trips_in_both_casings()
    {
        // The sample covers an array holding a number, an escaped quote, true, null and a nested
        // object with a negative fraction.
        const string text = "{\"a\":[1,\"x\\\"y\",true,null,{\"b\":-2.5}]}";
        // JsonDecode yields Hashtable and ArrayList, while jsonDecode yields JsonHash, and each
        // re-encodes to the same text. Truncated JSON and an object with no JSON form both give
        // null.
        var upper = (Hashtable)MiniJSON.JsonDecode(text);
        var lower = (JsonHash)MiniJSON.jsonDecode(text);
        Assert.IsType<ArrayList>(upper["a"]);
        Assert.IsType<Hashtable>(((IList)upper["a"])[4]);
        Assert.IsType<JsonHash>(((IList)lower["a"])[4]);
        Assert.Equal(text, MiniJSON.JsonEncode(upper));
        Assert.Equal(text, MiniJSON.jsonEncode(lower));
        Assert.Null(MiniJSON.JsonDecode("{\"a\":"));
        Assert.Null(MiniJSON.JsonEncode(new object()));
    }
}
