/*
 * Pushes corporations, projects, workers, attendance records and salaries to an upstream labour
 * real-name system over HTTP, and hands each upstream reply together with the pushed entity to
 * SyncWriteResult. All calls go through RequestServerCommon2, then RequestServer, then
 * RequestServerAsync. RequestServerAsync signs the request. RequestServer turns the raw reply into
 * an UpstreamResultMessage and catches exceptions. Project pushes must register corporations
 * first, because the returned company ids are written into the project request. Personnel and
 * attendance pushes are throttled by static state shared across instances, so calls are spaced at
 * least 600 ms apart.
 */
using VelraTro.CAP;
using VelraTro.Security.Model;
using VelraTro.Security.Model.Enums;
using VelraTro.Security.Model.Enums.GZ;
using VelraTro.Security.Model.Labor;
using VelraTro.Security.Upstream.DongGuan.Model;
using VelraTro.Security.Upstream.DongGuan.Request;
using VelraTro.Security.Upstream.DongGuan.Response;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Security.Upstream.DongGuan
{
    [Description("东莞建筑劳务人员实名制管理系统")]
    [Provider(ProviderName)]
    public class RealNameService : BaseRealNameService
    {
        /// <summary>
        /// Serves both as the provider key in the attribute above and as the name of the HttpClient
        /// created in RequestServerAsync.
        /// </summary>
        internal const string ProviderName = "DongGuan";

        private readonly IHttpClientFactory _clientFactory;
        private readonly IServiceProvider _service;
        private readonly ILogger _logger;
        private readonly ICapPublisher _capPublisher;

        private static JsonSerializerSettings _jsonSettings = null;

        /// <summary>
        /// Built lazily on first use and then shared by response logging, request logging, the
        /// signature text and ExecuteAsyc.
        /// </summary>
        private static JsonSerializerSettings JsonSettings
        {
            get
            {
                if (_jsonSettings == null)
                {
                    // Null members are dropped from output and unknown reply members are ignored,
                    // so optional request fields are omitted rather than sent as null.
                    _jsonSettings = new JsonSerializerSettings { Formatting = Formatting.None, TypeNameHandling = TypeNameHandling.None, MissingMemberHandling = MissingMemberHandling.Ignore, DateTimeZoneHandling = DateTimeZoneHandling.Local, NullValueHandling = NullValueHandling.Ignore };
                    _jsonSettings.Converters.Add(new JsonDateTimeConverter());
                }

                return _jsonSettings;
            }
        }

        /// <summary>
        /// Splits an OrgOutId of the form "token,corpId" into its two parts; see GetToken and
        /// GetCorpId.
        /// </summary>
        private readonly Regex _regex;
        /// <summary>
        /// Minimum spacing shared by the personnel throttle in DoApiLimitAccess and the attendance
        /// throttle in PushAttendAsync.
        /// </summary>
        private static TimeSpan _limitAccessLessTime = TimeSpan.FromMilliseconds(600);
        private static readonly object AsyncHandleResultForQueryObjLock = new object();
        /// <summary>
        /// Stays null until the first personnel push, which creates it through the ref parameter of
        /// DoApiLimitAccess.
        /// </summary>
        private static Stopwatch AsyncHandleResultForQueryStopwatch = null;
        /// <summary>
        /// Starts at the SQL minimum date, so the first attendance push never waits.
        /// </summary>
        private static DateTime _lastRequestAttendTime = SqlDateTime.MinValue.Value;
        private static readonly object _lockRequestAttend = new object();

        public RealNameService(IHttpClientFactory clientFactory, IServiceProvider service, ICapPublisher capPublisher, IHostingEnvironment env, ILoggerFactory loggerFactory)
            : base(capPublisher, env, loggerFactory)
        {
            _clientFactory = clientFactory;
            _service = service;
            _logger = loggerFactory.CreateLogger<RealNameService>();
            _capPublisher = capPublisher;

            // The lazy token group stops at the last comma only because the pattern is anchored
            // and corpId must be all digits. For example "ab-1,123" yields token "ab-1" and corpId
            // "123".
            _regex = new Regex(@"^(?<token>[\w\d-]+?),(?<corpId>\d+)$");
        }

        public override async Task<bool> PushProjectAsync(IEnumerable<PushProjectRequest> request, AuthInfo auth)
        {
            // A null or empty batch counts as a failure rather than a no-op success.
            if (request == null || request.Count() == 0) return await Task.FromResult(false);

            foreach (var item in request)
            {
                #region ----- Corp ------

                // A company id stays 0 when the project has no corporation of that type or its
                // registration returned no ComId.
                int builderCorp = 0, supervisorCorp = 0, proprietorCorp = 0;
                string manager = "", managerPhone = "";

                if (item.Corps != null && item.Corps.Count() > 0)
                {
                    foreach (var corp in item.Corps)
                    {
                        // The casts require each corp to be a Corp and the project to be a Project
                        // at runtime, otherwise they throw.
                        UpstreamResultMessage<CompanyResult> tempCorpResult = await RequestServerCommon2<PerCompanyRequest, DataCompany, CompanyResult>(new PerCompanyRequest
                        {
                            Data = new DataCompany
                            {
                                Name = corp.CorpName,
                                Email = ((Corp)corp).Email,
                                Type = corp.CorpType.ConvertToCorpType(),
                                SocialUnifiedCreditCode = corp.CorpCode,
                                VocationalAdmin = ((Project)item).LabourName,
                                VocationalAdminLinktel = ((Project)item).LabourPhone,
                                AreaId = "00441902"
                            }
                        }, auth);

                        bool hasOutId = false;
                        var tempCorpInfo = tempCorpResult.ResultData;
                        // OutId is set only when the reply carries a ComId. A reply that fails
                        // with a duplicate message can still supply one.
                        if (tempCorpInfo.HasVal() && tempCorpInfo.ComId.HasVal())
                        {
                            corp.OutId = tempCorpInfo.ComId.ToString();
                            // Type 9 fills the builder unit and the project manager fields, type 7
                            // the supervisor unit and type 8 the proprietor unit. Any other type
                            // only gets its OutId.
                            if (corp.CorpType == 9)
                            {
                                builderCorp = Convert.ToInt32(corp.OutId);
                                manager = corp.PMName;
                                managerPhone = corp.PMPhone;
                            }
                            else if (corp.CorpType == 7)
                            {
                                supervisorCorp = Convert.ToInt32(corp.OutId);
                            }
                            else if (corp.CorpType == 8)
                            {
                                proprietorCorp = Convert.ToInt32(corp.OutId);
                            }
                            hasOutId = true;
                        }

                        // Called before the failure check, so failed results are also passed on
                        // for the entity.
                        await SyncWriteResult(tempCorpResult, corp);

                        // A corporation that both failed and returned no id stops the whole batch.
                        // Projects already pushed keep their results.
                        if (!tempCorpResult.IsSuccessful && !hasOutId)
                        {
                            return await Task.FromResult(false);
                        }
                    }
                }



                #endregion

                // Dates use yyyy-MM-dd, and the completion date is sent both as EndDate and as
                // PlanCompletionDate.
                UpstreamResultMessage<ItemResult> itemResult = await RequestServerCommon2<PerItemRequest, DataItem, ItemResult>(new PerItemRequest
                {
                    Data = new DataItem
                    {
                        AreaId = "00441902",
                        Circs = item.PrjStatus.ConvertToProjectType(),
                        EndDate = item.CompleteDate.ToString("yyyy-MM-dd").Value(),
                        StartDate = item.StartDate.ToString("yyyy-MM-dd").Value(),
                        ItemName = item.Name,
                        ItemType = item.Type,
                        BuilderUnit = builderCorp,
                        SupervisorUnit = supervisorCorp,
                        ProprietorUnit = proprietorCorp,
                        Manager = manager,
                        ManagerPhone = managerPhone,
                        OthLicence = item.BuilderLicenseNum,
                        PlanCompletionDate = item.CompleteDate.ToString("yyyy-MM-dd").Value(),
                        SupLevel = 2
                    }
                }, auth);

                var tempItemInfo = itemResult.ResultData;
                if (tempItemInfo.HasVal() && tempItemInfo.ItemId.HasVal())
                {
                    item.OutId = tempItemInfo.ItemId.ToString();
                }
                await SyncWriteResult(itemResult, item);

                // The first failed project ends the batch with false. Later projects in the
                // request are not sent.
                if (!itemResult.IsSuccessful)
                {
                    return await Task.FromResult(false);
                }
            }

            return await Task.FromResult(true);
        }

        public override async Task<bool> PushPersonnelAsync(IEnumerable<PushPersonnelRequest> request, AuthInfo auth)
        {
            if (request == null || request.Count() == 0) return await Task.FromResult(false);

            foreach (var item in request)
            {
                // Waits so that consecutive worker pushes start at least 600 ms apart.
                DoApiLimitAccess(ref AsyncHandleResultForQueryStopwatch);

                UpstreamResult result;
                // SyncOP 1 sends a leave-office request. Every other value registers or updates
                // the worker.
                if (item.SyncOP == 1) // 离职
                {
                    result = await WorkerLeaveOfficeAsync(item, auth);
                }
                else
                {
                    var workerResult = await PerWorkerAsync(item, auth);
                    // Only SyncOP 0 records the returned roster id, so update pushes keep their
                    // existing ProjectPersonnelOutId.
                    if (item.SyncOP == 0) //添加
                    {
                        var tempWorkerInfo = workerResult.ResultData;
                        if (tempWorkerInfo.HasVal() && tempWorkerInfo.RosterWokerId.HasVal())
                        {
                            item.ProjectPersonnelOutId = tempWorkerInfo.RosterWokerId.ToString();
                        }
                    }
                    result = workerResult;
                }

                await SyncWriteResult(result, item);
            }

            // Returns true once every item has been sent, whatever the individual results.
            // Per-item outcomes only reach SyncWriteResult.
            return await Task.FromResult(true);
        }

        public override async Task<bool> PushAttendAsync(AttendanceItem item, AuthInfo auth)
        {
            if (item == null) return await Task.FromResult(false);

            // AttendState is Status shifted by one, so a Status of 0 is sent as 1.
            var request = new PerAttendInfoRequest
            {
                Data = new List<AttendanceInfo>
                {
                    new AttendanceInfo
                    {
                        RosterWokerId = item.ProjectPersonnelOutId,
                        CheckDate = item.Time.ToString("yyyy-MM-dd HH:mm:ss"),
                        ItemId = item.ProjectOutId.Value(),
                        DeviceNo = item.Sn.Value(),
                        Type = ((AttendWay)item.Verify).ConvertToAttendType(),
                        AttendState = item.Status + 1,
                        AttendPhotoUrl = item.FileName.ImageAbsoluteUri()
                    }
                }
            };

            UpstreamResultMessage<object> result;
            // The lock serialises all attendance pushes in the process. Because await is not
            // allowed inside a lock, the request is waited on synchronously.
            lock (_lockRequestAttend)
            {
                DateTime now = DateTime.Now;
                // If the previous request finished 200 ms ago, the thread sleeps the remaining 400
                // ms.
                if (_lastRequestAttendTime.Add(_limitAccessLessTime) > now)
                {
                    Thread.Sleep(_lastRequestAttendTime.Add(_limitAccessLessTime) - now);
                }

                result = RequestServerCommon2<PerAttendInfoRequest, List<AttendanceInfo>, object>(request, auth).GetAwaiter().GetResult();
                // The time is taken after the reply, so the spacing runs from the end of one
                // request to the start of the next.
                _lastRequestAttendTime = DateTime.Now;
            }

            await SyncWriteResult(result, item);

            return result.IsSuccessful;
        }

        public override async Task<bool> PushSalaryAsync(IEnumerable<PushSalaryRequest> request, AuthInfo auth)
        {
            if (request == null || !request.Any()) return await Task.FromResult(false);

            int pageIndex = 0;
            while (true)
            {
                // Batches of 50: with 120 salaries the pages hold 50, 50 and 20, and the fourth
                // Skip(150) is empty and ends the loop.
                var tempRequest = request.Skip(pageIndex * 50).Take(50);

                if (!tempRequest.Any()) break;

                // ComId is the personnel's corporation id for types 7, 8 and 9, otherwise the
                // corpId part of auth.OrgOutId. Owe is payable minus paid, for example 5000 - 4500
                // gives "500.00".
                var provideSalaryInfoRequest = new ProvideSalaryInfoRequest
                {
                    Data = tempRequest.Select(item => new ProvideSalaryInfo
                    {
                        ItemId = item.Personnel.ProjectOutId,
                        RosterWokerId = item.Personnel.ProjectPersonnelOutId.ToInt(),
                        ComId = HasCorpType(item.Personnel) ? item.Personnel.CorpOutId.ToInt() : GetCorpId(auth.OrgOutId),
                        Year = item.PaySalary.PayDate.Year,
                        Month = item.PaySalary.PayDate.Month,
                        Total = item.PaySalary.SalariesPayable.ToString("F2").Value(),
                        Real = item.PaySalary.ActuallyPaidSalary.ToString("F2").Value(),
                        Owe = (item.PaySalary.SalariesPayable - item.PaySalary.ActuallyPaidSalary).ToString("F2").Value()
                    }).ToList()
                };

                var result = await RequestServerCommon2<ProvideSalaryInfoRequest, List<ProvideSalaryInfo>, object>(provideSalaryInfoRequest, auth);
                // Every salary in the page gets the same batch result.
                foreach (var item in tempRequest)
                {
                    await SyncWriteResult(result, item);
                }

                // A failed page stops paging with false. Earlier pages stay pushed.
                if (!result.IsSuccessful) return await Task.FromResult(false);

                pageIndex++;
            }

            return await Task.FromResult(true);
        }


        private string GetWorkerTypeId(IEnumerable<DataDictionaryResult> workerTypes, PushPersonnelRequest request)
        {
            // Fallback id used when neither the dictionary name nor PositionCode gives a value.
            var workerTypeId = "416";
            var workerType = workerTypes?.FirstOrDefault(p => p.Name == request.PositionName);

            // A dictionary entry whose name equals PositionName wins. Otherwise trailing zeros are
            // cut from PositionCode and a 1 is put in front, so "1200" becomes "112".
            if (workerType.HasVal())
                workerTypeId = workerType.Id.ToString();
            else if (request.PositionCode.HasVal())
                workerTypeId = $@"1{request.PositionCode.TrimEnd('0')}";

            return workerTypeId;
        }

        public async Task<string> GetFileBase64StringByUrl(string url, ImageFormat format = null, int quality = 100, Size? size = null)
        {
            // Defaults to JPEG at quality 100 when no format is given.
            if (format == null) format = ImageFormat.Jpeg;
            var result = string.Empty;
            using (var client = _clientFactory.CreateClient("Image"))
            {
                try
                {
                    using (var stream = await client.GetStreamAsync(url))
                    using (var img = Image.FromStream(stream))
                    {
                        // With a size, the image is scaled through Zoom before encoding. Otherwise
                        // it is encoded at its own size.
                        var bytes = size.HasValue ? img.Zoom(size.Value, true).ToBytes(format, quality) : img.ToBytes(format, quality);

                        // Download, decode or encode failures and empty output all yield an empty
                        // string. Failures are only logged.
                        result = (bytes == null || bytes.Length == 0) ? string.Empty : Convert.ToBase64String(bytes);
                    }
                }
                catch (Exception exp)
                {
                    _logger.LogError(exp, $@"错误消息：{exp.Message}==>Url：{url}");
                }
            }

            return result;
        }

        public List<DataDictionaryResult> GetDataDictionaryResults(int dataType, AuthInfo auth)
        {
            // Blocks on the asynchronous request and returns null when the request produced no
            // message.
            var result = RequestServerCommon2<DataDictionaryRequest, DataDictionary, List<DataDictionaryResult>>(new DataDictionaryRequest
            {
                Data = new DataDictionary
                {
                    DataType = dataType
                }
            }, auth);

            return result.Result?.ResultData;
        }

        private async Task<UpstreamResultMessage<TResultData>> RequestServerCommon2<TReques, TData, TResultData>(TReques request, AuthInfo auth) where TReques : BaseRequest<TData>
        {
            return await RequestServer<TReques, TData, TResultData>(request, auth);
        }

        private async Task<UpstreamResultMessage<TResultData>> RequestServer<TReques, TData, TResultData>(TReques request, AuthInfo auth) where TReques : BaseRequest<TData>
        {
            ResponseResult<TResultData> resultObj = null;
            UpstreamResultMessage<TResultData> resultMessage = null;
            try
            {
                resultObj = await RequestServerAsync<TReques, TData, TResultData>(request, auth);

                _logger.LogInformation($@"东莞建筑劳务人员实名制管理系统->{JsonConvert.SerializeObject(resultObj, JsonSettings)}");

                // A missing reply becomes code "00001". Status 1 is reported as "200". Replies
                // whose message says the record already exists (已存在) or is already stored (已经入库)
                // count as success, so repeated pushes do not fail.
                resultMessage = resultObj == null ?
                    new UpstreamResultMessage<TResultData> { Code = "00001", IsSuccessful = false, Message = $@"{typeof(TReques).FullName} 请求失败" } :
                    new UpstreamResultMessage<TResultData>
                    {
                        Code = resultObj.StatusCode == 1 ? "200" : resultObj.StatusCode.ToString(),
                        Message = resultObj.Message,
                        IsSuccessful = resultObj.HasVal() && (resultObj.IsSuccessful || resultObj.Message.Contains("已存在") || resultObj.Message.Contains("已经入库")),
                        Error = resultObj.Error,
                        ResultData = resultObj.ResultData
                    };

                // Successful replies return without further logging. Failures also log the request
                // data.
                if (resultMessage.IsSuccessful) return resultMessage;

                _logger.LogError($@"{typeof(TReques).FullName} 请求失败->{resultMessage.Message}");
                _logger.LogError($@"请求实例->{JsonConvert.SerializeObject(request.Data, JsonSettings)}");
            }
            catch (Exception exp)
            {
                // Any exception becomes a failed message with code "00001" instead of propagating
                // to the push methods.
                _logger.LogError(exp, exp.Message);
                resultMessage = new UpstreamResultMessage<TResultData> { Code = "00001", Message = exp.Message, IsSuccessful = false, Error = exp.Message };
            }

            return resultMessage;
        }

        private async Task<ResponseResult<TResultData>> RequestServerAsync<TReques, TData, TResultData>(TReques request, AuthInfo auth) where TReques : BaseRequest<TData>
        {
            using (HttpClient client = _clientFactory.CreateClient(ProviderName))
            {
                // A blank OrgOutId uses the AppKey as token. Otherwise the token part of OrgOutId
                // is used, or the whole string if it does not match the pattern.
                var token = string.IsNullOrWhiteSpace(auth.OrgOutId) ? auth.AppKey : GetToken(auth.OrgOutId);

                request.EndPointBaseUri = new Uri(auth.EndPoint);

                request.Token = token;
                // Timestamp format yyMMddHHmmss, local time.
                request.Timestamp = DateTime.Now.ToString("yyMMddHHmmss");
                IDictionary<string, object> bodyParameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                bodyParameters.Add("Data", request.Data);

                // The signed text is token, "body", the JSON of {Data: ...}, then timestamp, token
                // and version each after its own label, and finally the token again. The body is
                // serialised with the same JsonSettings that are passed to ExecuteAsyc below.
                var signatureText = request.Token + "body" + JsonConvert.SerializeObject(bodyParameters, JsonSettings) + "timestamp" + request.Timestamp + "token" + request.Token + "version" + request.Version + request.Token;

                // Uppercase hex of the MD5 of that text.
                request.Signature = signatureText.MD5_32().ToUpper();

                request.Logger = _logger;
                request.Service = _service;

                return await client.ExecuteAsyc<ResponseResult<TResultData>>(request, JsonSettings, false);
            }
        }


        private string GetToken(string orgOutId)
        {
            // Returns the whole input when it is not in "token,corpId" form.
            var match = _regex.Match(orgOutId);
            return match.Success ? match.Groups["token"].Value : orgOutId;
        }

        private int GetCorpId(string orgOutId)
        {
            // Returns 0 when the input is not in "token,corpId" form, which then becomes the
            // company id sent upstream.
            var match = _regex.Match(orgOutId);
            return match.Success ? match.Groups["corpId"].Value.ToInt() : 0;
        }

        private bool HasCorpType(BaseCorp corp)
        {
            // Types 7, 8 and 9 are the project corporation types handled in PushProjectAsync. Only
            // these use the entity's own CorpOutId.
            return (corp.CorpType == 9) || (corp.CorpType == 8) || (corp.CorpType == 7);
        }





        private Task<UpstreamResultMessage<object>> WorkerLeaveOfficeAsync(PushPersonnelRequest item, AuthInfo auth, DateTime? exitTime = null)
        {
            var request = new WorkerLeaveOfficeRequest
            {
                Data = new List<WorkerLeaveOfficeInfo>
                {
                    new WorkerLeaveOfficeInfo
                    {
                        // The roster id is taken from OutId, and exitTime, when given, overrides
                        // item.ExitTime.
                        RosterWokerId = item.OutId,
                        OutDate = (exitTime ?? item.ExitTime).ToString("yyyy-MM-dd"),
                        GrantInfo = item.Notes,
                        ItemId = item.ProjectOutId
                    }
                }
            };

            return RequestServerCommon2<WorkerLeaveOfficeRequest, IEnumerable<WorkerLeaveOfficeInfo>, object>(request, auth);
        }

        private async Task<UpstreamResultMessage<WorkerResult>> PerWorkerAsync(PushPersonnelRequest item, AuthInfo auth)
        {
            // Fetches dictionary type 8 on every worker push so the worker type can be matched by
            // name.
            List<DataDictionaryResult> workerTypes = GetDataDictionaryResults(8, auth);

            #region ----- request ------

            // ExpiryDate is sent only when the id card type converts to 1. Any other type sends
            // "长期" (long-term). The head photo is embedded as Base64 and is empty when the
            // download fails.
            var request = new PerWorkerRequest
            {
                Data = new WorkerInfo
                {
                    ItemId = item.ProjectOutId,
                    RosterWokerType = GetWorkerTypeId(workerTypes, item).ToInt(),
                    RosterWoker = item.PersonnelArchivesId.ToString(),
                    Title = item.Name,
                    Sex = ((Gender)item.Gender).ConvertToSex(),
                    Nation = ((Race)item.Ethnicity).ConvertToNationality(),
                    BirthDate = item.DateOfBirth?.ToString("yyyy-MM-dd"),
                    CompanyId = HasCorpType(item) ? item.CorpOutId.ToInt() : GetCorpId(auth.OrgOutId),
                    ReNo = item.Phone.Value(),
                    HeadIcard = item.ICNumber.Value(),
                    ReTime = item.EntryTime.ToString("yyyy-MM-dd"),
                    ReTel = item.Phone.Value(),
                    ReLiving = ((PhoneType)item.PhoneType).ConvertToPhoneType(),
                    ReJob = item.PositionCode.Value(),
                    ReContactName = item.TelName.Value(),
                    ReContactPhone = item.TelPhone.Value(),
                    ExpiryDate =((IdCardType)item.IdCardType).ConvertToIdCardType() == 1 ? item.IdExpirationDate?.ToString("yyyy-MM-dd") : "长期",
                    Photo = (await GetFileBase64StringByUrl(item.HeadPhoto)).Value()
                }
            };
            // A training record id is sent as a certificate. Without one, placeholder "无" (none)
            // values are sent, and the certificate number is the ID card number with "-无"
            // appended.
            if (item.PersonnelTrainingOutID.HasText())
            {
                request.Data.WorkerCertificates = new List<WorkerCertificate>
                {
                    new WorkerCertificate
                    {
                        CertificateId = item.PersonnelTrainingOutID
                    }
                };
            }
            else
            {
                request.Data.CertificateTitle = "无证件 ";
                request.Data.CertificateNo = $@"{item.ICNumber}-无";
                request.Data.Level = "无";
            }

            #endregion

            return await RequestServerCommon2<PerWorkerRequest, WorkerInfo, WorkerResult>(request, auth);
        }

        private void DoApiLimitAccess(ref Stopwatch stopwatch)
        {
            // The first call only creates and starts the watch. Because the watch is passed by
            // ref, the new instance is stored in the static field.
            if (stopwatch == null)
                stopwatch = new Stopwatch();
            else
            {
                stopwatch.Stop();

                // Elapsed time runs from the start of the previous push. With 450 ms elapsed the
                // thread sleeps 155 ms: the 150 ms remaining plus 5 ms.
                if (stopwatch.ElapsedMilliseconds < _limitAccessLessTime.TotalMilliseconds)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(_limitAccessLessTime.TotalMilliseconds - stopwatch.ElapsedMilliseconds + 5));
                }

                stopwatch.Reset();
            }

            stopwatch.Start();
        }
    }
}
