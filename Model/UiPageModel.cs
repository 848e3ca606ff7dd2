/*
 * A flat set of string properties with no logic of its own; callers set and read each one
 * directly, and nothing here ties one value to another.
 */
namespace Model
{
    public class UiPageModel
    {
        /// <summary>
        /// Most properties start as an empty string, so reading one that was never assigned gives
        /// "" rather than null.
        /// </summary>
        public string StudentInfo { get; set; } = "";
        public string CardRecharge { get; set; } = "";
        public string StuPay { get; set; } = "";
        public string HeadMasterQuery { get; set; } = "";
        public string ChargeCount { get; set; } = "";
        public string FinancialCount { get; set; } = "";
        public string LeaderQuery { get; set; } = "";
        /// <summary>
        /// This one has no initializer, so it stays null until assigned; the same holds for
        /// StuArrears, PayTitle, ReceiptBillTitle and ElectronicQueryTitle.
        /// </summary>
        public string QueryPayTitle { get; set; }
        public string CardId { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string StuArrears { get; set; }
        public string StuHomeTitle { get; set; } = "";
        public string PayQuery { get; set; } = "";
        public string Pay { get; set; } = "";
        public string PayTitle { get; set; }
        public string ReceiptBill { get; set; } = "";
        public string ReceiptBillTitle { get; set; }
        public string ElectronicQuery { get; set; } = "";
        public string ElectronicQueryTitle { get; set; }
        public string SchoolFee { get; set; }="";
        public string AgencyCharge { get; set; }="";
        public string StuList { get; set; } = "";
        public string StuAdd { get; set; } = "";
        public string MultipleChildMa { get; set; } = "";
        
    }
}
