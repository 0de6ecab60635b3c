/*
 * Wraps each server call in a Web request to a path under Url, with named parameters, and unpacks
 * the JSON reply through Result. Login and Time call back only on success. The score reports
 * always call back with a bool, and Scores hands the typed items straight through. UpdateHashes
 * merges a save table from the server into the local one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Vellatix;
using Vellatix.Json;

/// <summary>
/// The game's client for its server. Every answer is {"result": ...} or {"error": "..."}.
/// </summary>
public static class Server
{
    // The server's address: GAME_SERVER_URL if set, else the loopback default; the host may set it.
    public static string Url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:5080/";

    static Web Request(string path)
    {
        return new Web(Url.TrimEnd('/'), path);
    }

    // A reply with an "error" gives null after logging it.
    static JsonHash Result(JsonHash hash)
    {
        // A missing "result" counts as a failure too, and a null reply is logged as "no answer".
        if (hash == null || hash.ContainsKey("error") || !hash.ContainsKey("result"))
        {
            Debug.LogError("Server error: " + (hash == null ? "no answer" : hash.GetString("error")));
            return null;
        }
        return hash;
    }

    public static void Time(Action<string> completed)
    {
        Request("time").Get((JsonHash hash) =>
        {
            // On failure completed is never called, so a caller waiting on it keeps waiting.
            if (Result(hash) != null) completed(hash.GetString("result"));
        });
    }

    public static void Login(string socialId, Action<JsonHash> completed)
    {
        var web = Request("login");
        web["socialId"] = socialId;
        web.Get((JsonHash hash) =>
        {
            if (Result(hash) != null) completed(hash.GetObject("result"));
        });
    }

    public static void Scores(string level, string[] socialIds, Action<IEnumerable<ScoreItem>> completed)
    {
        var web = Request("scores");
        web["level"] = level;
        web["ids"] = string.Join(",", socialIds);
        // The items go to completed without passing through Result.
        web.Get<ScoreItem>((ScoreItem[] items) => completed(items));
    }

    public static void ScoreReport(string socialId, string name, int chapter, int level, int score, Action<bool> completed)
    {
        var web = Request("score");
        web["socialId"] = socialId;
        web["name"] = name;
        web["chapter"] = chapter;
        web["level"] = level;
        web["score"] = score;
        // Completed is always called: false on an error, or when the result is false.
        web.Post((JsonHash hash) => completed(Result(hash) != null && hash.GetBool("result")));
    }

    public static void ScoreReport(string socialId, List<MassScoreItem> scores, Action<bool> completed)
    {
        var list = new ArrayList();
        foreach (var item in scores)
        {
            // Each entry becomes {"chapter", "level", "score"}; Hashtable key order is not fixed,
            // so the keys can come out in any order.
            list.Add(new Hashtable { { "chapter", item.Chapter }, { "level", item.Level }, { "score", item.Score } });
        }
        // The batch posts to "scores", the same path that Scores uses with Get.
        var web = Request("scores");
        web["socialId"] = socialId;
        web["scores"] = MiniJSON.JsonEncode(list);
        web.Post((JsonHash hash) => completed(Result(hash) != null && hash.GetBool("result")));
    }

    // Saves loaded from the server replace the matching entries of the current table.
    public static void UpdateHashes(Hashtable loaded, Hashtable current)
    {
        // Loaded keys overwrite, keys found only in current stay, and loaded itself is left
        // unchanged.
        foreach (DictionaryEntry entry in loaded)
        {
            current[entry.Key] = entry.Value;
        }
    }
}
