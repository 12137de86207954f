/*
 * One class per upstream call. ExecuteAsyc uses the class name without its Request suffix as the
 * endpoint, so renaming a class changes the URL it calls. Leavers, attendance and salaries are
 * sent as lists; the other calls send one object.
 */
using VelraTro.Security.Upstream.DongGuan.Model;
using System.Collections.Generic;

namespace VelraTro.Security.Upstream.DongGuan.Request
{
    public class PerCompanyRequest : BaseRequest<DataCompany> { }

    public class PerItemRequest : BaseRequest<DataItem> { }

    public class PerWorkerRequest : BaseRequest<WorkerInfo> { }

    public class WorkerLeaveOfficeRequest : BaseRequest<IEnumerable<WorkerLeaveOfficeInfo>> { }

    public class PerAttendInfoRequest : BaseRequest<List<AttendanceInfo>> { }

    public class ProvideSalaryInfoRequest : BaseRequest<List<ProvideSalaryInfo>> { }

    public class DataDictionaryRequest : BaseRequest<DataDictionary> { }
}
