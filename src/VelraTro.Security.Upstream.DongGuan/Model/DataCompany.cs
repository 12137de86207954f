/*
 * Data payloads for registering a company and a project and for a dictionary query. Field names
 * and types follow the upstream JSON, and dates are passed as text.
 */
using System;

namespace VelraTro.Security.Upstream.DongGuan.Model
{
    public class DataCompany
    {
        public String Name { get; set; }
        public String Email { get; set; }
        public Int32 Type { get; set; }
        public String SocialUnifiedCreditCode { get; set; }
        public String VocationalAdmin { get; set; }
        public String VocationalAdminLinktel { get; set; }
        public String AreaId { get; set; }
    }

    public class DataItem
    {
        public String AreaId { get; set; }
        public Int32 Circs { get; set; }
        public String EndDate { get; set; }
        public String StartDate { get; set; }
        public String ItemName { get; set; }
        public Int32 ItemType { get; set; }
        /// <summary>
        /// These hold company ids. The project-push test expects the corps' ids here, and the test
        /// server refuses a project whose BuilderUnit is not a company it registered.
        /// </summary>
        public Int32 BuilderUnit { get; set; }
        public Int32 SupervisorUnit { get; set; }
        public Int32 ProprietorUnit { get; set; }
        public String Manager { get; set; }
        public String ManagerPhone { get; set; }
        public String OthLicence { get; set; }
        public String PlanCompletionDate { get; set; }
        public Int32 SupLevel { get; set; }
    }

    public class DataDictionary
    {
        /// <summary>
        /// The test server answers 8 with its list of worker types and any other value with an
        /// empty list.
        /// </summary>
        public Int32 DataType { get; set; }
    }
}
