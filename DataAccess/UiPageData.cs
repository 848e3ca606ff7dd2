/*
 * Reads an XML file of UI label sets and returns a UiPageModel filled from the root child whose ID
 * text equals the "UiSet" configuration value. Each direct child is checked in turn, and a match
 * copies 24 element texts into the model.
 */
using System.Linq;
using System.Xml.Linq;
using Model;

namespace DataAccess
{
    public class UiPageData
    {
        public static UiPageModel GetPageUiData(string xmlFilePath)
        {
            UiPageModel model = new UiPageModel();

            // Elements() yields only the root's direct children. The file is loaded again on every
            // call.
            var eles = from ele in XElement.Load(xmlFilePath).Elements()
                       select ele;
            foreach (var ele in eles)
            {
                // A child with no ID element makes Element return null, so .Value throws. If
                // several children match, later ones overwrite earlier values, so the last match
                // wins.
                if (ele.Element("ID").Value == ConfigHelper.GetValue("UiSet"))
                {
                    // Every one of these named elements must exist in the matching child, or
                    // .Value throws.
                    model.StudentInfo = ele.Element("StudentInfo").Value;
                    model.CardRecharge = ele.Element("CardRecharge").Value;
                    model.StuPay = ele.Element("StuPay").Value;
                    model.HeadMasterQuery = ele.Element("HeadMasterQuery").Value;
                    model.ChargeCount = ele.Element("ChargeCount").Value;
                    model.FinancialCount = ele.Element("FinancialCount").Value;
                    model.LeaderQuery = ele.Element("LeaderQuery").Value;
                    model.CardId = ele.Element("CardId").Value;
                    model.Mobile = ele.Element("Mobile").Value;
                    model.StuHomeTitle = ele.Element("StuHomeTitle").Value;
                    model.PayQuery = ele.Element("PayQuery").Value;
                    model.Pay = ele.Element("Pay").Value;
                    model.ReceiptBill = ele.Element("ReceiptBill").Value;
                    model.ElectronicQuery = ele.Element("ElectronicQuery").Value;
                    model.QueryPayTitle = ele.Element("QueryPayTitle").Value;
                    model.StuArrears = ele.Element("StuArrears").Value;
                    model.PayTitle = ele.Element("PayTitle").Value;
                    model.ReceiptBillTitle = ele.Element("ReceiptBillTitle").Value;
                    model.ElectronicQueryTitle = ele.Element("ElectronicQueryTitle").Value;
                    model.SchoolFee = ele.Element("SchoolFee").Value;
                    model.AgencyCharge = ele.Element("AgencyCharge").Value;
                    model.StuList = ele.Element("StuList").Value;
                    model.StuAdd = ele.Element("StuAdd").Value;
                    model.MultipleChildMa = ele.Element("MultipleChildMa").Value;
                }
            }

            // With no match, the model is returned as newly constructed.
            return model;
        }
    }
}
