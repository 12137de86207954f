/*
 * Holds one salary payment: when it was paid, what was owed and what was actually paid.
 */
using System;

namespace VelraTro.Security.Model.Labor
{
    public class PaySalary
    {
        public DateTime PayDate { get; set; }
        public Decimal SalariesPayable { get; set; }
        public Decimal ActuallyPaidSalary { get; set; }
    }
}
