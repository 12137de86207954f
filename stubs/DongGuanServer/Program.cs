// Stand-in for the DongGuan construction-labour real-name system (东莞建筑劳务人员实名制管理系统),
// which can't be had here: its seven calls, signed as the provider signs them, with their state in
// memory, and a blank placeholder photo at /photo.jpg.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Unicode;

DongGuanServer.Create(args).Run();

public static class DongGuanServer
{
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };

    public static WebApplication Create(String[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var state = new State();

        app.MapGet("/photo.jpg", () => Results.Stream(typeof(DongGuanServer).Assembly.GetManifestResourceStream("blank.jpg"), "image/jpeg"));
        app.MapPost("/{name}", async (String name, HttpRequest request) =>
        {
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            String token = request.Query["token"], timestamp = request.Query["timestamp"], version = request.Query["version"];
            var sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(token + "body" + body + "timestamp" + timestamp + "token" + token + "version" + version + token)));
            if (sign != request.Query["sign"]) return Answer(0, "签名错误");

            var data = JsonNode.Parse(body)?["Data"];
            lock (state)
            {
                return name switch
                {
                    "PerCompany" => state.PerCompany(data),
                    "PerItem" => state.PerItem(data),
                    "PerWorker" => state.PerWorker(data),
                    "WorkerLeaveOffice" or "PerAttendInfo" => state.CheckRoster(data, Int32.MaxValue),
                    "ProvideSalaryInfo" => state.CheckRoster(data, 50),
                    "DataDictionary" => Answer(1, "成功", (Int32?)data?["DataType"] == 8 ? State.WorkerTypes : new Object[0]),
                    _ => Answer(0, $"没有接口 {name}"),
                };
            }
        });

        return app;
    }

    internal static IResult Answer(Int32 statusCode, String message, Object resultData = null)
    {
        return Results.Json(new { StatusCode = statusCode, Message = message, Error = (String)null, ResultData = resultData }, Options);
    }

    private class State
    {
        internal static readonly Object[] WorkerTypes = { new { Id = 401, Name = "钢筋工" }, new { Id = 402, Name = "木工" }, new { Id = 403, Name = "砌筑工" }, new { Id = 416, Name = "普工" } };

        private readonly Dictionary<String, Int32> _companies = new Dictionary<String, Int32>();
        private readonly HashSet<String> _items = new HashSet<String>();
        private readonly Dictionary<(String Item, String Card), Int32> _workers = new Dictionary<(String, String), Int32>();
        private readonly Dictionary<String, String> _workerItems = new Dictionary<String, String>();

        internal IResult PerCompany(JsonNode data)
        {
            String name = data?["Name"]?.ToString(), code = data?["SocialUnifiedCreditCode"]?.ToString();
            if (String.IsNullOrWhiteSpace(name) || String.IsNullOrWhiteSpace(code)) return Answer(0, "企业名称和统一社会信用代码不能为空");
            if (_companies.TryGetValue(code, out var comId)) return Answer(0, "企业已存在", new { ComId = comId });

            _companies[code] = comId = _companies.Count + 1;
            return Answer(1, "成功", new { ComId = comId });
        }

        internal IResult PerItem(JsonNode data)
        {
            if (String.IsNullOrWhiteSpace(data?["ItemName"]?.ToString())) return Answer(0, "项目名称不能为空");
            if (!_companies.ContainsValue((Int32?)data["BuilderUnit"] ?? 0)) return Answer(0, $"施工单位 {data["BuilderUnit"]} 不存在");

            _items.Add((_items.Count + 1).ToString());
            return Answer(1, "成功", new { ItemId = _items.Count });
        }

        internal IResult PerWorker(JsonNode data)
        {
            String item = data?["ItemId"]?.ToString(), card = data?["HeadIcard"]?.ToString();
            if (!_items.Contains(item ?? "")) return Answer(0, $"项目 {item} 不存在");
            if (String.IsNullOrWhiteSpace(card)) return Answer(0, "身份证号不能为空");

            if (!_workers.TryGetValue((item, card), out var rosterWokerId))
            {
                _workers[(item, card)] = rosterWokerId = _workerItems.Count + 1;
                _workerItems[rosterWokerId.ToString()] = item;
            }
            return Answer(1, "成功", new { RosterWokerId = rosterWokerId });
        }

        internal IResult CheckRoster(JsonNode data, Int32 most)
        {
            var rows = data.AsArray();
            if (rows.Count > most) return Answer(0, $"每次最多 {most} 条");

            foreach (var row in rows)
            {
                String rosterWokerId = row?["RosterWokerId"]?.ToString(), item = row?["ItemId"]?.ToString();
                if (!_workerItems.TryGetValue(rosterWokerId ?? "", out var workerItem) || workerItem != item) return Answer(0, $"项目 {item} 没有人员 {rosterWokerId}");
            }
            return Answer(1, "成功");
        }
    }
}
