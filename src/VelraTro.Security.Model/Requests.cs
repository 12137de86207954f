/*
 * Input shapes for the provider operations. AuthInfo says where and as whom to call, and the
 * project, personnel, salary and attendance classes carry one job's entities. The tests expect a
 * push to write ids back into these same objects (OutId, ProjectPersonnelOutId), so a caller must
 * keep the instances it passed to read those ids.
 */
using System;
using System.Collections.Generic;
using VelraTro.Security.Model.Labor;

namespace VelraTro.Security.Model
{
    public class AuthInfo
    {
        public String AppKey { get; set; }
        /// <summary>
        /// The tests expect a value such as tok-1,77 to supply both the token sent upstream and the
        /// company id put into worker records.
        /// </summary>
        public String OrgOutId { get; set; }
        /// <summary>
        /// Used as the base URL of every call. The call name is appended to it as text, so it must
        /// end with a slash.
        /// </summary>
        public String EndPoint { get; set; }
    }

    /// <summary>
    /// The tests expect CorpType 9, 7 and 8 to fill a project's builder, supervisor and proprietor
    /// unit, and OutId to hold the corp's id after a push.
    /// </summary>
    public class BaseCorp
    {
        public Int64 CorpType { get; set; }
        public String CorpName { get; set; }
        public String CorpCode { get; set; }
        public String PMName { get; set; }
        public String PMPhone { get; set; }
        public String OutId { get; set; }
    }

    /// <summary>
    /// Project files are read through CorpConverter so that their corps become this class and Email
    /// survives deserialization.
    /// </summary>
    public class Corp : BaseCorp
    {
        public String Email { get; set; }
    }

    public class PushProjectRequest
    {
        /// <summary>
        /// Declared as BaseCorp, so without a converter Newtonsoft creates BaseCorp objects and
        /// drops Email.
        /// </summary>
        public IEnumerable<BaseCorp> Corps { get; set; }
        public SByte PrjStatus { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime CompleteDate { get; set; }
        public String Name { get; set; }
        public Int32 Type { get; set; }
        public String BuilderLicenseNum { get; set; }
        public String OutId { get; set; }
    }

    public class Project : PushProjectRequest
    {
        public String LabourName { get; set; }
        public String LabourPhone { get; set; }
    }

    /// <summary>
    /// Derives from BaseCorp, so a person also carries the corp fields, OutId among them. The tests
    /// set OutId to the worker's ProjectPersonnelOutId when pushing a leaver.
    /// </summary>
    public class PushPersonnelRequest : BaseCorp
    {
        /// <summary>
        /// The tests push new hires with 0, leavers with 1 and updates with 2.
        /// </summary>
        public Int32 SyncOP { get; set; }
        public String ProjectOutId { get; set; }
        /// <summary>
        /// Filled in by a successful push, as the tests expect.
        /// </summary>
        public String ProjectPersonnelOutId { get; set; }
        public String CorpOutId { get; set; }
        public Int64 PersonnelArchivesId { get; set; }
        public String Name { get; set; }
        public Int32 Gender { get; set; }
        public Int32 Ethnicity { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public String Phone { get; set; }
        public String ICNumber { get; set; }
        public DateTime EntryTime { get; set; }
        public DateTime ExitTime { get; set; }
        public Int32 PhoneType { get; set; }
        public String TelName { get; set; }
        public String TelPhone { get; set; }
        public Int32 IdCardType { get; set; }
        public DateTime? IdExpirationDate { get; set; }
        public String HeadPhoto { get; set; }
        public String PositionName { get; set; }
        public String PositionCode { get; set; }
        /// <summary>
        /// The tests expect this to be sent as the CertificateId of the worker's certificate.
        /// </summary>
        public String PersonnelTrainingOutID { get; set; }
        public String Notes { get; set; }
    }

    public class PushSalaryRequest
    {
        public PushPersonnelRequest Personnel { get; set; }
        /// <summary>
        /// The tests expect the amount owed to be payable minus paid: 100 and 80 give "20.00".
        /// </summary>
        public PaySalary PaySalary { get; set; }
    }

    public class AttendanceItem
    {
        public String ProjectPersonnelOutId { get; set; }
        public String ProjectOutId { get; set; }
        public DateTime Time { get; set; }
        public String Sn { get; set; }
        public Int32 Verify { get; set; }
        public Int32 Status { get; set; }
        /// <summary>
        /// A file name that is resolved against CommonExtensions.ImageBaseUri before sending, as
        /// the tests expect.
        /// </summary>
        public String FileName { get; set; }
    }
}
