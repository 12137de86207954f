/*
 * Data payloads for the worker calls: registering or updating a worker, recording leavers,
 * attendance punches and salary rows. Field types follow the upstream JSON, so RosterWokerId is
 * text in some classes and a number in ProvideSalaryInfo, and dates and money travel as strings.
 */
using System;
using System.Collections.Generic;

namespace VelraTro.Security.Upstream.DongGuan.Model
{
    public class WorkerInfo
    {
        public String ItemId { get; set; }
        /// <summary>
        /// The tests expect the Id of the dictionary entry that matches the position, e.g. 402 for
        /// 木工.
        /// </summary>
        public Int32 RosterWokerType { get; set; }
        public String RosterWoker { get; set; }
        public String Title { get; set; }
        public String Sex { get; set; }
        public String Nation { get; set; }
        public String BirthDate { get; set; }
        /// <summary>
        /// The tests expect the number after the comma in AuthInfo.OrgOutId here, e.g. 77.
        /// </summary>
        public Int32 CompanyId { get; set; }
        public String ReNo { get; set; }
        /// <summary>
        /// Together with ItemId this identifies a worker: pushing the same pair again gets the same
        /// RosterWokerId back from the test server.
        /// </summary>
        public String HeadIcard { get; set; }
        public String ReTime { get; set; }
        public String ReTel { get; set; }
        public Int32 ReLiving { get; set; }
        public String ReJob { get; set; }
        public String ReContactName { get; set; }
        public String ReContactPhone { get; set; }
        public String ExpiryDate { get; set; }
        /// <summary>
        /// Base64 of a JPEG picture; the tests expect it to begin with /9j/, which is how the JPEG
        /// start bytes encode.
        /// </summary>
        public String Photo { get; set; }
        /// <summary>
        /// The tests expect PersonnelTrainingOutID to arrive here as a CertificateId.
        /// </summary>
        public List<WorkerCertificate> WorkerCertificates { get; set; }
        public String CertificateTitle { get; set; }
        public String CertificateNo { get; set; }
        public String Level { get; set; }
    }

    public class WorkerCertificate
    {
        public String CertificateId { get; set; }
    }

    public class WorkerLeaveOfficeInfo
    {
        public String RosterWokerId { get; set; }
        public String OutDate { get; set; }
        public String GrantInfo { get; set; }
        public String ItemId { get; set; }
    }

    public class AttendanceInfo
    {
        public String RosterWokerId { get; set; }
        public String CheckDate { get; set; }
        public String ItemId { get; set; }
        public String DeviceNo { get; set; }
        public Int32 Type { get; set; }
        public Int32 AttendState { get; set; }
        /// <summary>
        /// An absolute URL; the tests expect the image base URL followed by the file name.
        /// </summary>
        public String AttendPhotoUrl { get; set; }
    }

    public class ProvideSalaryInfo
    {
        public String ItemId { get; set; }
        public Int32 RosterWokerId { get; set; }
        public Int32 ComId { get; set; }
        public Int32 Year { get; set; }
        public Int32 Month { get; set; }
        /// <summary>
        /// Money as text; the tests expect two decimals, so 100 payable and 80 paid give an Owe of
        /// "20.00".
        /// </summary>
        public String Total { get; set; }
        public String Real { get; set; }
        public String Owe { get; set; }
    }
}
