/*
 * Declares plain data classes made of settable public properties. Two of them declare no members,
 * and one only wraps a list of another.
 */
using System.Collections.Generic;

namespace SynoLia
{
    /// <summary>One invoice claim of an order, as Order_Invoice_Claim_Get lists it.</summary>
    public class orderInvoiceList
    {
        /// <summary>
        /// Ids here are not all of one type: this one is a string while OrderId is a long. The
        /// dates below are strings as well, so this class does no date parsing.
        /// </summary>
        public string OrderInvoiceImageId { get; set; }
        public long OrderId { get; set; }
        public string OrderNo { get; set; }
        public string InvoiceImage { get; set; }
        public string InvoiceNo { get; set; }
        public decimal InvoiceValue { get; set; }
        public decimal KoyeInvoiceValue { get; set; }
        public string Product_DivisionName { get; set; }
        public string InvoiceClaimDateTime { get; set; }
        public string ClaimApproveByRM { get; set; }
        public string ClaimApproveByZM { get; set; }
        public string ClaimRejectByRM { get; set; }
        public string ClaimRejectByZM { get; set; }
        public string InvoiceDate { get; set; }
    }

    public class orderInvoiceData
    {
    }

    public class leaveRequest
    {
    }

    public class cleLeaveRequest
    {
        /// <summary>
        /// No constructor creates this list, so it starts null. Code that adds to it must assign a
        /// list first.
        /// </summary>
        public List<leaveRequest> objLeaveRequestList { get; set; }
    }
}
