/*
 * Integration tests that run RealNameService against the in-process DongGuanServer over loopback
 * HTTP. The Host fixture starts one server and one service for the whole class, recording every
 * outgoing request in Sent and every published message in its publisher. Each test instance notes
 * how many of both already existed, so Sent and Published show only its own traffic; this holds
 * because xUnit runs the tests of one class one at a time. Server state is shared across tests, so
 * each test uses its own codes (P1, R1, K1, W1 …) to keep companies and workers apart.
 */
using VelraTro.CAP;
using VelraTro.Security.Model;
using VelraTro.Security.Model.Labor;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace VelraTro.Security.Upstream.DongGuan.Tests
{
    /// <summary>The server stand-in on a free loopback port, and RealNameService created as the example creates it.</summary>
    public sealed class Host : IAsyncLifetime
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port; the actual address is read from Urls
        /// after the server starts.
        /// </summary>
        private readonly WebApplication _server = DongGuanServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
        public InMemoryCapPublisher Publisher { get; } = new InMemoryCapPublisher();
        /// <summary>
        /// Static, because the factory creates the handler and the handler has no reference to the
        /// fixture.
        /// </summary>
        public static ConcurrentQueue<String> Sent { get; } = new ConcurrentQueue<String>();
        public RealNameService Service { get; private set; }
        public String Url { get; private set; }

        /// <summary>
        /// The server starts first, because its address is needed for ImageBaseUri and for the
        /// EndPoint the tests use.
        /// </summary>
        public async Task InitializeAsync()
        {
            await _server.StartAsync();
            // Urls gives the address without a trailing slash; the added slash lets call names and
            // photo.jpg be appended as text.
            Url = _server.Urls.First() + "/";
            // Makes attendance file names resolve to this server, e.g. a.jpg to {Url}a.jpg.
            CommonExtensions.ImageBaseUri = new Uri(Url);

            var builder = WebApplication.CreateBuilder();
            // The Recorder sits only on the client named DongGuan, so only requests sent through
            // that name reach Sent.
            builder.Services.AddHttpClient("DongGuan").AddHttpMessageHandler(() => new Recorder());
            // Registers the fixture's own publisher, so the tests can read what the service
            // published.
            builder.Services.AddSingleton<ICapPublisher>(Publisher);
            // RealNameService itself is not registered; it takes its constructor arguments from
            // this container.
            Service = ActivatorUtilities.CreateInstance<RealNameService>(builder.Build().Services);
        }

        public Task DisposeAsync() => _server.StopAsync();

        private class Recorder : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Reads the body before passing the request on. Each entry is the full URL, a
                // space and the JSON body, which Sent later filters by /name?.
                Sent.Enqueue($"{request.RequestUri} {await request.Content.ReadAsStringAsync(cancellationToken)}");
                return await base.SendAsync(request, cancellationToken);
            }
        }
    }

    public class RealNameServiceTests : IClassFixture<Host>
    {
        private readonly Host _host;
        private readonly AuthInfo _auth;
        /// <summary>
        /// xUnit creates a new instance for each test, so these initializers snapshot the shared
        /// queue as each test begins.
        /// </summary>
        private readonly Int32 _published, _sent = Host.Sent.Count;

        public RealNameServiceTests(Host host)
        {
            _host = host;
            // EndPoint is the server URL with its trailing slash. OrgOutId is empty here; one test
            // passes its own token and company id instead.
            _auth = new AuthInfo { AppKey = "key", OrgOutId = "", EndPoint = host.Url };
            _published = host.Publisher.Messages.Count;
        }

        /// <summary>
        /// The messages this test published, in order, each parsed as the { Result, Entity }
        /// payload of SyncWriteResult.
        /// </summary>
        private JObject[] Published => _host.Publisher.Messages.Skip(_published).Select(p => JObject.Parse(p.Value)).ToArray();

        /// <summary>
        /// The question mark stops one call name from also matching a longer one.
        /// </summary>
        private String[] Sent(String name) => Host.Sent.Skip(_sent).Where(p => p.Contains($"/{name}?")).ToArray();

        /// <summary>
        /// Each corp gets code-type as its CorpCode, e.g. P1-9. The tests rely on that reaching the
        /// server as the credit code it keys companies by, so the same code and type in two
        /// projects hit the same company.
        /// </summary>
        private static Project NewProject(String code, params Int64[] corpTypes) => new Project
        {
            Name = code, PrjStatus = 1,
            Corps = corpTypes.Select(p => new Corp { CorpType = p, CorpName = code, CorpCode = $"{code}-{p}" }).ToList()
        };

        /// <summary>
        /// Type 9 gives the project a builder unit, which the server requires before it accepts a
        /// project. The worker then points at the project's new OutId and at the server's blank
        /// photo.
        /// </summary>
        private async Task<PushPersonnelRequest> NewWorker(String code)
        {
            var project = NewProject(code, 9);
            await _host.Service.PushProjectAsync(new[] { project }, _auth);
            var worker = new PushPersonnelRequest { ProjectOutId = project.OutId, ICNumber = code, HeadPhoto = _host.Url + "photo.jpg" };
            await _host.Service.PushPersonnelAsync(new[] { worker }, _auth);
            return worker;
        }

        [Fact]
        public async Task PushProject_SetsOutIdsOfCorpsAndProject()
        {
            var project = NewProject("P1", 9, 7, 8);

            Assert.True(await _host.Service.PushProjectAsync(new[] { project }, _auth));

            var corps = project.Corps.Select(p => p.OutId).ToArray();
            // Corps of types 9, 7 and 8 are expected as builder, supervisor and proprietor, with
            // their ids written unquoted as numbers.
            Assert.Contains($"\"BuilderUnit\":{corps[0]},\"SupervisorUnit\":{corps[1]},\"ProprietorUnit\":{corps[2]}", Sent("PerItem").Single());
            // The three corps publish first, so the project's own message is the fourth.
            Assert.Equal(project.OutId, (String)Published[3]["Entity"]["OutId"]);
            Assert.All(Published, p => Assert.True((Boolean)p["Result"]["IsSuccessful"]));
        }

        [Fact]
        public async Task PushProject_StopsAtARefusedCorp()
        {
            var project = NewProject("R1", 9);
            // A blank credit code makes the server refuse the company, and the project must then
            // not be sent at all.
            project.Corps.First().CorpCode = null;

            Assert.False(await _host.Service.PushProjectAsync(new[] { project }, _auth));
            Assert.Empty(Sent("PerItem"));
        }

        [Fact]
        public async Task PushProject_KnownCorpCountsAsSuccessAndKeepsItsId()
        {
            var first = NewProject("K1", 9);
            var again = NewProject("K1", 9);

            Assert.True(await _host.Service.PushProjectAsync(new[] { first, again }, _auth));

            Assert.Equal(first.Corps.First().OutId, again.Corps.First().OutId);
            Assert.NotNull(again.OutId);
            // Index 2 is the second project's corp, after the first project's corp and project.
            // The server answers it with 企业已存在 and status 0, yet the published result must still
            // count as success.
            Assert.Equal("企业已存在", (String)Published[2]["Result"]["Message"]);
            Assert.True((Boolean)Published[2]["Result"]["IsSuccessful"]);
        }

        [Fact]
        public async Task PushPersonnel_SpacesWorkersAndAddsThemWithTheirPhotoAndLeaves()
        {
            var hired = await NewWorker("W1");
            hired.PersonnelTrainingOutID = "PX-1";
            // A leave record names the worker by OutId, using the id that the first push wrote
            // back.
            var leave = new PushPersonnelRequest { SyncOP = 1, OutId = hired.ProjectPersonnelOutId, ProjectOutId = hired.ProjectOutId };

            var watch = Stopwatch.StartNew();
            Assert.True(await _host.Service.PushPersonnelAsync(new[] { hired, leave }, _auth));

            // Two people in one push must take at least 600 ms, so the service is expected to wait
            // between them.
            Assert.True(watch.ElapsedMilliseconds >= 600);
            Assert.NotNull(hired.ProjectPersonnelOutId);
            // Entry 0 is the push made inside NewWorker; /9j/ is how the base64 of a JPEG begins.
            Assert.Contains("\"Photo\":\"/9j/", Sent("PerWorker")[0]);
            // Entry 1 is the re-push of hired, which now carries a training id.
            Assert.Contains("\"CertificateId\":\"PX-1\"", Sent("PerWorker")[1]);
            Assert.All(Published, p => Assert.True((Boolean)p["Result"]["IsSuccessful"]));
        }

        [Fact]
        public async Task PushPersonnel_TakesTokenAndCorpFromOrgOutIdAndTypeFromDictionary()
        {
            var project = (await NewWorker("T1")).ProjectOutId;
            // The test expects the token and the company id to be taken from OrgOutId split at the
            // comma. The server then checks signatures made with tok-1.
            var auth = new AuthInfo { OrgOutId = "tok-1,77", EndPoint = _host.Url };
            var named = new PushPersonnelRequest { SyncOP = 2, ProjectOutId = project, ICNumber = "T1", PositionName = "木工" };
            var coded = new PushPersonnelRequest { SyncOP = 2, ProjectOutId = project, ICNumber = "T1", PositionName = "电工", PositionCode = "2300" };

            await _host.Service.PushPersonnelAsync(new[] { named, coded }, auth);

            // Skip(1) drops the push that NewWorker made with the fixture's auth.
            var sent = Sent("PerWorker").Skip(1).ToArray();
            Assert.All(sent, p => Assert.Contains("token=tok-1&", p));
            Assert.All(sent, p => Assert.Contains("\"CompanyId\":77", p));
            // 木工 is in the server's worker types with Id 402. 电工 is not, and the second worker
            // also carries a PositionCode.
            Assert.Contains("\"RosterWokerType\":402", sent[0]);
            Assert.Contains("\"RosterWokerType\":123", sent[1]);
        }

        [Fact]
        public async Task PushAttend_SpacesPunchesAndMakesThePhotoAbsolute()
        {
            var worker = await NewWorker("A1");
            var item = new AttendanceItem { ProjectPersonnelOutId = worker.ProjectPersonnelOutId, ProjectOutId = worker.ProjectOutId, FileName = "a.jpg" };

            var watch = Stopwatch.StartNew();
            Assert.True(await _host.Service.PushAttendAsync(item, _auth));
            Assert.True(await _host.Service.PushAttendAsync(item, _auth));

            // Two punches by the same worker are likewise expected to be at least 600 ms apart.
            Assert.True(watch.ElapsedMilliseconds >= 600);
            Assert.Contains($"\"AttendPhotoUrl\":\"{_host.Url}a.jpg\"", Sent("PerAttendInfo")[0]);
        }

        [Fact]
        public async Task PushAttend_ForAnUnknownWorkerFails()
        {
            // The server refuses an unknown roster id and names it in its message, and that
            // message must reach the published result.
            Assert.False(await _host.Service.PushAttendAsync(new AttendanceItem { ProjectPersonnelOutId = "9999" }, _auth));
            Assert.Contains("9999", (String)Published[0]["Result"]["Message"]);
        }

        [Fact]
        public async Task PushSalary_SendsPagesOfFifty()
        {
            var worker = await NewWorker("S1");
            var salary = new PushSalaryRequest { Personnel = worker, PaySalary = new PaySalary { SalariesPayable = 100, ActuallyPaidSalary = 80 } };

            // 51 rows against the server's limit of 50 per call must go out as two requests, 50
            // rows and then 1.
            Assert.True(await _host.Service.PushSalaryAsync(Enumerable.Repeat(salary, 51), _auth));

            Assert.Equal(2, Sent("ProvideSalaryInfo").Length);
            // The second page holds the one remaining row; 100 payable less 80 paid is written as
            // 20.00.
            Assert.Contains("\"Owe\":\"20.00\"", Sent("ProvideSalaryInfo")[1]);
            // Counts only salary entities, because NewWorker also published its corp, project and
            // worker.
            Assert.Equal(51, Published.Count(p => p["Entity"]["PaySalary"] != null));
        }

        [Fact]
        public void GetDataDictionaryResults_ListsWorkerTypes()
        {
            // The server answers data type 8 with its worker types, in which 钢筋工 has Id 401.
            Assert.Contains(_host.Service.GetDataDictionaryResults(8, _auth), p => p.Id == 401 && p.Name == "钢筋工");
        }

        [Fact]
        public async Task GetFileBase64StringByUrl_ZoomsAndEncodesAsJpeg()
        {
            var base64 = await _host.Service.GetFileBase64StringByUrl(_host.Url + "photo.jpg", size: new Size(16, 16));

            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(base64))))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
                // The test expects the aspect ratio to be kept, as Zoom does with keepRatio: a
                // source three wide by four tall fits a 16×16 box as 12×16.
                Assert.Equal(new Size(12, 16), image.Size);
            }
        }

        [Fact]
        public async Task GetFileBase64StringByUrl_GivesEmptyForWhatIsNoImage()
        {
            // The server maps this path for POST only, so a GET returns no image and the result is
            // expected to be an empty string.
            Assert.Equal(String.Empty, await _host.Service.GetFileBase64StringByUrl(_host.Url + "PerCompany"));
        }
    }
}
