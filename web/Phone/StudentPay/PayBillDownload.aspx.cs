/*
 * Renders payment receipts as JPEG images for one fee serial number from the query string, or
 * streams back an already rendered image when a file name is given. Page_Load may first sign the
 * payer in through a keyed link, then either downloads a file or runs a stored procedure whose
 * rows GenBillJpeg folds into BillItem objects, one per run of equal V119SCBZ values. The
 * configured bg_type chooses the SaveJpg variant. Each variant draws dates, a Tip line, fee lines,
 * a Chinese uppercase total, operators and a stamp onto a fresh copy of a template image, then
 * saves it under images/bill as BillNo-Num.jpg. The layout settings read into fields when the page
 * is constructed are shared by all of them.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PubUnit;
using Utility;
using System.Data;
using System.Web;
using DynamicUpdate;
using DataAccess;

public partial class Phone_StudentPay_PayBillDownload : System.Web.UI.Page
{
    /// <summary>
    /// 账单小票
    /// </summary>
    protected List<BillItem> billList = new List<BillItem>();
    /// <summary>
    /// Set by SaveJpg7 for each item it draws. It is true when the item's ItemFee is 代收费 and the
    /// card template is used, and false otherwise, so after the loop it reflects the last item.
    /// </summary>
    protected bool IsAgFee;

    /// <summary>
    /// Read once per page instance. 1 suppresses the school title and the school name line in the
    /// layouts that check it and makes GenBillJpeg fill the extra student fields. 0 lets layouts 3,
    /// 12 and 13 take the title from the row. 2 picks a 楷体 title, and 3 a configured one in
    /// SaveJpg6 and SaveJpg7. Convert.ToInt32 turns a null string into 0 and throws FormatException
    /// on non-numeric text, so a bad setting fails the page when it is constructed.
    /// </summary>
    int school_type = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("SchoolType")); //小票归属
    /// <summary>
    /// Selects the receipt layout. It sets the row count sent to the stored procedure, which
    /// columns GenBillJpeg copies into each item, and which SaveJpg method draws it. Values
    /// GenBillJpeg does not match fall back to SaveJpg.
    /// </summary>
    int bg_type = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("BgType")); //小票样式 
    /// <summary>
    /// Vertical spacing for fee rows. For bg_type 13 in SaveJpg2 and bg_type 14 in SaveJpg4 it is
    /// the full row pitch, because 25 is subtracted and then added back. In SaveJpg6 and SaveJpg7
    /// it is added to a 25 pixel base, so a value of 5 gives a 30 pixel pitch.
    /// </summary>
    int iBillRowSpace = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("BillRowSpace"));
    /// <summary>
    /// Default value passed to the stored procedure as its second argument. Page_Load replaces it
    /// with 6, 15 and 7 for bg_type 2, 4 and 5.
    /// </summary>
    int iBillRowNum = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("BillRowNum"));
    /// <summary>
    /// Length argument handed to BillItem.GetComment for the remark in SaveJpg6 (bg_type 7, 8 and
    /// 10), SaveJpg7 and SaveJpg8.
    /// </summary>
    int iRemarksLength = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("RemarksLength"));

    /// <summary>
    /// Stamp rectangle for the layouts that take it from configuration: bg_type 11, 13 and 14. The
    /// other layouts use fixed rectangles. The Rectangle constructor takes x, y, width, height, so
    /// iYzW comes before iYzH there.
    /// </summary>
    int iYzX = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("YzX"));
    int iYzY = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("YzY"));
    int iYzH = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("YzH"));
    int iYzW = Convert.ToInt32(PubUnit.ConfigHelper.GetValue("YzW"));

    /// <summary>
    /// Font family for the text in SaveJpg4 only. If the name is not installed, GDI+ substitutes a
    /// default family instead of failing.
    /// </summary>
    string strFont = PubUnit.ConfigHelper.GetValue("BillFont");

    /// <summary>
    /// Runs three steps in order: an optional sign-in from a keyed link, a file download when t is
    /// present, and otherwise receipt generation. The no parameter is required for all three;
    /// without it the method returns before touching the database.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {

        string serialNo = Request.QueryString["no"];

        if (string.IsNullOrEmpty(serialNo))
        {
            return;
        }

        DAL dal = new DAL();

        // A missing or blank IsSafeModeUse counts as "0", which enables the keyed sign-in below;
        // any other value skips it.
        string IsSafeModeUse = PubUnit.ConfigHelper.GetValue("IsSafeModeUse");
        IsSafeModeUse = !string.IsNullOrWhiteSpace(IsSafeModeUse) ? IsSafeModeUse : "0";

        if (IsSafeModeUse == "0")
        {
            string myOrderQueryKey = PubUnit.ConfigHelper.GetValue("OrderQueryKey");

            string idkey = Request.QueryString["bsKey"];

            // Both the bsKey query value and the configured OrderQueryKey must be non-blank. The
            // key is compared after Base64 decoding as UTF-8, using String.Equals, which is
            // ordinal and case-sensitive.
            if (!string.IsNullOrWhiteSpace(idkey) && !string.IsNullOrWhiteSpace(myOrderQueryKey))
            {
                string idkey2 = Util.DecodeBase64("utf-8", idkey);

                if (idkey2.Equals(myOrderQueryKey))
                {
                    // The ITEMBH value of the SCHOOL_SKFREE row whose ID is the serial number
                    // serves as the user id. That user's open_id from w_user is then passed to
                    // LoginAdd, so the session belongs to the payer of this serial number.
                    string user_id = dal.GetFieldByWhere("ITEMBH", "SCHOOL_SKFREE", "ID", serialNo);
                    string openId = dal.GetFieldByWhere("open_id", "w_user", "user_id", user_id);
                    Utility.SessionUtil.LoginAdd(openId);
                }
            }
        }

        //t为文件名 下载文件
        string filename = Request.QueryString["t"];
        // A download request ends here. FileDownload finishes the response with Response.End, so
        // no receipt is generated on the same request.
        if (!String.IsNullOrEmpty(filename))
        {
            // Path.GetFileName keeps only the last segment of t, so the file is always looked up
            // directly inside images/bill. The unstripped t is still sent as the suggested
            // download name.
            string fileName = Server.MapPath("~") + String.Format("/images/bill/{0}", Path.GetFileName(filename));
            FileDownload(fileName, filename);
            return;
        }

        
        #region 多明细发票
        // Row count for the stored procedure: the configured BillRowNum unless the layout has a
        // fixed capacity. For example, bg_type 4 sends 15.
        int iScbz = iBillRowNum;

        if (bg_type == 2)
        {
            iScbz = 6;
        }
        else if (bg_type == 4)
        {
            iScbz = 15;
        }
        else if (bg_type == 5)
        {
            iScbz = 7;
        }

        // Reads SOFTUSEDW from PRP_SYS_PARA with the same field, table, column, value argument
        // order as the calls above, using "1" and "1" as the condition. The result becomes the
        // school name GenBillJpeg puts on items whose layout has no other title source.
        string bkrs = dal.GetFieldByWhere("SOFTUSEDW", "PRP_SYS_PARA", "1", "1");
        DynamicUpdateSQLServer du = new DynamicUpdateSQLServer();
        // The ? placeholders are filled in order, first the serial number and then iScbz. The
        // result table is named tb, which is the name read back below.
        DataSet ds = du.GetData("tb", "exec SP_FM_SCHOOL_SKFREEEDIT_eBILL ?,?", new object[] { serialNo, iScbz });
        // Nothing is drawn when the procedure returns no rows; billList then stays empty.
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            DataTable dt = ds.Tables["tb"];

            GenBillJpeg(dt, serialNo, bkrs);
        }

        #endregion
    }

    /// <summary>
    /// Folds the procedure's rows into one BillItem per consecutive run of equal V119SCBZ values,
    /// then hands the list to the SaveJpg variant for bg_type. Rows are expected to be ordered by
    /// that value. A value that reappears after another one starts a second item with the same Num,
    /// and if its BillNo also matches, its image overwrites the earlier one.
    /// </summary>
    private void GenBillJpeg(DataTable dt, string serialNo, string school)
    {
        List<BillItem> list = new List<BillItem>();

        // The first item is created before the loop with an empty BillNo, which is what sends the
        // first row into the group-start branch.
        BillItem item = new BillItem();

        foreach (DataRow row in dt.Rows)
        {
            item.WorkUnitName = Convert.ToString(row["P_V120单位名称"]);

            // True for the first row of each group: either nothing has been filled yet, or this
            // row's V119SCBZ differs from the current item's Num. Later rows of the same group
            // fall to the else branch, which only adds fee lines.
            if (string.IsNullOrEmpty(item.BillNo) || (!string.IsNullOrEmpty(item.BillNo) && item.Num != Convert.ToInt32(row["V119SCBZ"])))
            {
                // A change of V119SCBZ closes the current item and starts a fresh one, whose empty
                // BillNo lets the block below fill it from this row.
                if (!string.IsNullOrEmpty(item.BillNo) && item.Num != Convert.ToInt32(row["V119SCBZ"]))
                {
                    list.Add(item);
                    item = new BillItem();
                }

                if (string.IsNullOrEmpty(item.BillNo))
                {
                    item.BillNo = Convert.ToString(row["P_V119注册号"]);
                    item.Date = Convert.ToDateTime(row["P_V119缴费日期"]);
                    // With school_type 1, the student, term, parent phone and payment-method
                    // fields that SaveJpg7 prints are filled. This Tip format has no {1}, so the
                    // 学期年级 argument is passed but not printed.
                    if (school_type == 1)
                    {
                        item.Tip = string.Format( "{0}   {2}   {3}   {4}", 
                            row["P_V119姓名"], row["P_V119学期年级"], row["P_V119专业标准"], row["P_V119缴费学期"], row["P_V119收费方式"]);
                        item.PayType = Convert.ToString(row["P_V119收费方式"]);
                        item.StuTerm = Convert.ToString(row["P_V119缴费学期"]);
                        item.ParentTel = Convert.ToString(row["P_V120家长电话"]);
                        item.StuName = Convert.ToString(row["P_V119姓名"]);
                        item.StuClass = Convert.ToString(row["P_V119专业班级"]);
                    }
                    else if (this.bg_type == 14)
                    {
                        item.Tip = string.Format("{0}", row["P_V119姓名"]);
                    }
                    else
                    {
                        item.Tip = string.Format("{0}  {1}  {2}  {3}  {4}",
                            row["P_V119姓名"], row["P_V119学期年级"], row["P_V119专业标准"], row["P_V119缴费学期"], row["P_V119收费方式"]);
                    }


                    // These assignments run after the school_type choice above, so for bg_type 3,
                    // 12 and 13 they replace the Tip set there. Layouts 3 and 12 move the grade
                    // and payment method into Comment1 and Comment2, which SaveJpg2 prints in its
                    // side column.
                    if (bg_type == 3 || bg_type == 12)
                    {
                        item.Tip = string.Format("{0}   {1}   {2}", row["P_V119姓名"], row["P_V119专业标准"], row["P_V119缴费学期"]);
                        item.Comment1 = Convert.ToString(row["P_V119学期年级"]);
                        item.Comment2 = Convert.ToString(row["P_V119收费方式"]);
                    }
                    else if (bg_type == 13)
                    {
                        item.StuName = Convert.ToString(row["P_V119姓名"]);
                        item.StuSex = Convert.ToString(row["P_V120性别"]);
                        item.ParentTel = Convert.ToString(row["P_V120家长电话"]);
                        item.StuQQ = Convert.ToString(row["P_V120学号"]);
                        item.Tip = string.Format("{0}   {1}", row["P_V120学制层次"], row["P_V119专业标准"]);
                        item.ZsTeacher = Convert.ToString(row["P_V120招生老师姓名"]);
                        item.ZsTeacherTel = Convert.ToString(row["P_V120招生老师电话"]);
                        item.Comment1 = Convert.ToString(row["P_V119备注"]);
                        item.PayType = Convert.ToString(row["P_V119收费方式"]);
                    }
                    else if (bg_type == 4 || bg_type == 14)
                    {
                        item.Comment1 = Convert.ToString(row["P_V119备注"]);
                    }
                }

                // Sets the layout-specific Tip, School and comments, then the two operators and
                // Num. It runs after the block above, so for bg_type 6 to 11 its Tip replaces the
                // one set there.
                if (string.IsNullOrEmpty(item.Oper1))
                {
                    // bg_type 5 keeps the Tip set above and takes School from the grade column.
                    if (bg_type == 5)
                    {
                        item.School = Convert.ToString(row["P_V119学期年级"]);
                        item.Comment1 = Convert.ToString(row["P_V12缴费方式"]);
                        item.Comment2 = Convert.ToString(row["P_V120赠送项目"]);
                    }
                    else if (bg_type == 6)
                    {
                        item.Tip = string.Format("{0}  {1}  {2}  {3}   {4}",
                            row["P_V119学期年级"], row["P_V119姓名"], row["P_V120身份证号"], row["P_V119专业标准"], row["P_V119缴费学期"]);
                        item.School = Convert.ToString(row["P_V119学期年级"]);
                        item.Comment1 = Convert.ToString(row["P_V12缴费方式"]);
                        item.Comment2 = Convert.ToString(row["P_V120赠送项目"]);
                    }
                    else if (bg_type == 7)
                    {
                        // The whole Tip is drawn as one string, so the long runs of spaces are
                        // what place each value under its column on the template.
                        item.Tip = string.Format("{0}      {1}      {2}      {3}        {4}              {5}", row["P_V119姓名"], row["P_V120身份证号"], row["P_V119专业标准"], row["P_V119专业班级"], row["P_V119缴费学期"], row["P_V119收费方式"]);
                        item.School = Convert.ToString(row["P_V119学期年级"]);
                        item.Comment1 = Convert.ToString(row["P_V119备注"]);
                        item.Comment2 = Convert.ToString(row["P_V120赠送项目"]);
                    }
                    else if (bg_type == 8)
                    {
                        item.Tip = string.Format("{0}      {1}      {2}      {3}        {4}              {5}", row["P_V119姓名"], row["P_V119学期年级"], row["P_V120缴费类别"], row["P_V119专业标准"], row["P_V120注册号"], row["P_V119收费方式"]);
                        item.School = Convert.ToString(row["P_V119学期年级"]);
                        item.Comment1 = Convert.ToString(row["P_V119备注"]);
                        item.Comment2 = Convert.ToString(row["P_V120赠送项目"]);
                    }
                    else if (bg_type == 9)
                    {
                        item.Tip = string.Format("{0}      {1}      {2}      {3}        {4}              {5}", row["P_V119姓名"], row["P_V119学期年级"], row["P_V120缴费类别"], row["P_V119专业标准"], row["P_V120注册号"], row["P_V119收费方式"]);
                        item.Comment1 = Convert.ToString(row["P_V119备注"]);
                        item.Comment2 = Convert.ToString(row["P_V120赠送项目"]);

                        string titleStud9 = Convert.ToString(row["P_V120票据抬头"]);
                        string billPicUrl9 = Convert.ToString(row["P_V120票据地址"]);
                        string billPicUrl9yz = Convert.ToString(row["P_V120盖章地址"]);

                        // If the row gives none of title, bill template path and stamp path, the
                        // grade column serves as School and the default sj.jpg and yz.png
                        // templates are used. If any one of the three is given, all three are
                        // taken, so a row with only a template path gets an empty School.
                        if (string.IsNullOrWhiteSpace(titleStud9) && string.IsNullOrWhiteSpace(billPicUrl9) && string.IsNullOrWhiteSpace(billPicUrl9yz))
                        {
                            item.School = Convert.ToString(row["P_V119学期年级"]);
                        }
                        else
                        {
                            item.School = Convert.ToString(row["P_V120票据抬头"]);
                            item.BillUrl = Convert.ToString(row["P_V120票据地址"]);
                            item.YzUrl = Convert.ToString(row["P_V120盖章地址"]);
                        }
                    }
                    else if (bg_type == 10)
                    {
                        // Empty strings fill the unused placeholders, so the remaining values keep
                        // their place in the spacing.
                        item.Tip = string.Format("{0}      {1}      {2}      {3}        {4}              {5}", row["P_V119姓名"], row["P_V119学期年级"], row["P_V120缴费类别"], "", row["P_V120身份证号"], "");
                        item.School = Convert.ToString(row["P_V119学期年级"]);
                        item.Comment1 = Convert.ToString(row["P_V119备注"]);
                        item.Comment2 = Convert.ToString(row["P_V120赠送项目"]);

                        string titleStud10 = Convert.ToString(row["P_V120票据抬头"]);
                        string billPicUrl10 = Convert.ToString(row["P_V120票据地址"]);
                        string billPicUrl10yz = Convert.ToString(row["P_V120盖章地址"]);

                        if (string.IsNullOrWhiteSpace(titleStud10) && string.IsNullOrWhiteSpace(billPicUrl10) && string.IsNullOrWhiteSpace(billPicUrl10yz))
                        {
                            item.School = Convert.ToString(row["P_V119学期年级"]);
                        }
                        else
                        {
                            item.School = Convert.ToString(row["P_V120票据抬头"]);
                            item.BillUrl = Convert.ToString(row["P_V120票据地址"]);
                            item.YzUrl = Convert.ToString(row["P_V120盖章地址"]);
                        }
                    }
                    else if (bg_type == 11)
                    {
                        // Same spacing scheme as the other wide layouts, with only name, major and
                        // class filled and the last three slots empty.
                        item.Tip = string.Format("{0}                      {1}             {2}                     {3}        {4}              {5}", row["P_V119姓名"], row["P_V119专业标准"], row["P_V119专业班级"], "", "", "");
                        item.School = Convert.ToString(row["P_V119学期年级"]);
                        item.Comment1 = Convert.ToString(row["P_V119备注"]);
                        item.Comment2 = Convert.ToString(row["P_V120赠送项目"]);

                        string titleStud11 = Convert.ToString(row["P_V120票据抬头"]);
                        string billPicUrl11 = Convert.ToString(row["P_V120票据地址"]);
                        string billPicUrl11yz = Convert.ToString(row["P_V120盖章地址"]);

                        if (string.IsNullOrWhiteSpace(titleStud11) && string.IsNullOrWhiteSpace(billPicUrl11) && string.IsNullOrWhiteSpace(billPicUrl11yz))
                        {
                            item.School = Convert.ToString(row["P_V119学期年级"]);
                        }
                        else
                        {
                            item.School = Convert.ToString(row["P_V120票据抬头"]);
                            item.BillUrl = Convert.ToString(row["P_V120票据地址"]);
                            item.YzUrl = Convert.ToString(row["P_V120盖章地址"]);
                        }
                    }
                    else if (bg_type == 13)
                    {
                        item.YzUrl = Convert.ToString(row["P_V120盖章地址"]);
                        item.School = school;
                    }
                    else
                    {
                        // All other layouts use the SOFTUSEDW value passed in as school.
                        item.School = school;
                    }

                    item.Oper1 = Convert.ToString(row["P_V119收款人"]);
                    item.Oper2 = Convert.ToString(row["P_V120制单人"]);

                    // Num is the value later rows are compared against. Together with BillNo it
                    // forms the image file name.
                    item.Num = Convert.ToInt32(row["V119SCBZ"]);
                }

                // For bg_type 3, 12 and 13 this runs after the block above. With school_type 0,
                // the row's title replaces School, or the grade column does when the title is
                // blank.
                if (string.IsNullOrEmpty(item.IdCard))
                {
                    if (bg_type == 3 || bg_type == 12 || bg_type == 13)
                    {
                        if (school_type == 0)
                        {
                            string titleStud = Convert.ToString(row["P_V120票据抬头"]);
                            if (string.IsNullOrWhiteSpace(titleStud))
                            {
                                item.School = Convert.ToString(row["P_V119学期年级"]);
                            }
                            else
                            {
                                item.School = Convert.ToString(row["P_V120票据抬头"]);
                            }
                        }
                        item.IdCard = Convert.ToString(row["P_V120身份证号"]);
                    }
                }

                // On a group's first row the fee line is added even when both name and amount are
                // empty, so the drawn list can begin with a blank 0.00 line. ItemFee is updated
                // only when the name is set or the amount is non-zero. Convert.ToDecimal throws on
                // a DBNull amount.
                var fee = new Tuple<string, decimal>(Convert.ToString(row["P_V120应收费项目"]), Convert.ToDecimal(row["P_V120金额"]));
                if (!string.IsNullOrEmpty(fee.Item1) || fee.Item2 != 0)
                {
                    item.ItemFee = Convert.ToString(row["P_V120应收费项目"]);
                }
                item.Items.Add(fee);
            }
            else
            {
                // Follow-on rows add a fee only when the item name is non-empty, so a row with an
                // amount but no name is dropped. ItemFee ends as the name of the last fee added,
                // which SaveJpg7 compares with 代收费.
                if (item.Num == Convert.ToInt32(row["V119SCBZ"]))
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(row["P_V120应收费项目"])))
                    {
                        var fee1 = new Tuple<string, decimal>(Convert.ToString(row["P_V120应收费项目"]), Convert.ToDecimal(row["P_V120金额"]));
                        item.ItemFee = Convert.ToString(row["P_V120应收费项目"]);
                        item.Items.Add(fee1);
                    }
                }
            }
        }

        // The item still open after the loop is added here, so an empty table would still yield
        // one blank item. Page_Load only calls this method with at least one row.
        list.Add(item);
        //list为小票对象集合

        billList = list;

        // bg_type 13 goes to SaveJpg8, not SaveJpg2. Values without a branch, including 0, use
        // SaveJpg.
        if (bg_type == 1)
        {
            SaveJpg(list, serialNo);
        }
        else if (bg_type == 2 || bg_type == 3 || bg_type == 12)
        {
            SaveJpg2(list, serialNo);
        }
        else if (bg_type == 4 || bg_type == 14)
        {
            SaveJpg4(list, serialNo);
        }
        else if (bg_type == 5)
        {
            SaveJpg5(list, serialNo);
        }
        else if (bg_type == 6 || bg_type == 7 || bg_type == 8 || bg_type == 9 || bg_type == 10)
        {
            SaveJpg6(list, serialNo);
        }
        else if (bg_type == 11)
        {
            SaveJpg7(list, serialNo);
        }
        else if (bg_type == 13)
        {
            SaveJpg8(list, serialNo);
        }
        else
        {
            SaveJpg(list, serialNo);
        }
    }

    /// <summary>
    /// Draws each item onto a fresh load of images/sj.jpg, so the template file itself is never
    /// written. The result is saved as images/bill/BillNo-Num.jpg, replacing any earlier image of
    /// that name.
    /// </summary>
    private void SaveJpg(List<BillItem> list, string serialNo)
    {
        foreach (var item in list)
        {
            string sourceFileName = Server.MapPath("~/images/sj.jpg");

            Image sourceImage = Image.FromFile(sourceFileName);
            string sourceFileName3 = Server.MapPath("~/images/yz.png");
            Image sourceImage3 = Image.FromFile(sourceFileName3);
            // Graphics.FromImage works only on non-indexed pixel formats, which a loaded JPEG has.
            Graphics sg = Graphics.FromImage(sourceImage);

            //学校抬头
            if (school_type != 1)
            {
                // Unless school_type is 1, the school name plus 专用收据 is printed as a grey 16-point
                // title at (300, 10).
                SolidBrush blackBrush = new SolidBrush(Color.FromArgb(111, 106, 110));
                Font font8 = new Font("微软雅黑", 16);
                sg.DrawString(string.Format("{0}专用收据", item.School), font8, blackBrush, 300, 10);
            }
            //给图上加上文字
            SolidBrush redBrush2 = new SolidBrush(Color.FromArgb(49, 126, 243));
            Font font7 = new Font("微软雅黑", 12);
            // Year, month and day are drawn separately into the template's date boxes.
            sg.DrawString(item.Date.Year.ToString(), font7, redBrush2, 100, 30);
            sg.DrawString(item.Date.Month.ToString(), font7, redBrush2, 180, 30);
            sg.DrawString(item.Date.Day.ToString(), font7, redBrush2, 240, 30);
            // The receipt number is BillNo-Num followed by the serial number. For example, BillNo
            // R1, Num 2 and serial 88 print R1-2,88.
            sg.DrawString(string.Format("{0}-{1},{2}", item.BillNo, item.Num, serialNo), font7, redBrush2, 470, 30);

            sg.DrawString(item.Tip, font7, redBrush2, 140, 58);

            // Far alignment puts the amount's right edge at the given x, so amounts of different
            // widths line up at x = 600.
            var rightStringFormat = new StringFormat();
            rightStringFormat.Alignment = StringAlignment.Far;


            int iRow = 0;
            decimal dTotalRecAmt = 0;
            foreach (var fee in item.Items)
            {
                // Each fee line sits 30 pixels below the previous one, giving rows at y = 131,
                // 161, 191 and so on, while the loop also accumulates the total.
                sg.DrawString(fee.Item1, font7, redBrush2, 100, 131 + iRow * 30);
                sg.DrawString(fee.Item2.ToString("N2"), font7, redBrush2, 600, 131 + iRow * 30, rightStringFormat);
                dTotalRecAmt += fee.Item2;
                iRow++;
            }

            //数字转中文金额
            string hz = dTotalRecAmt.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");

            // Removes everything before the first non-zero digit (after an optional minus sign).
            // It collapses each run of zeros and small-unit letters A to E into a single 0,
            // dropped when a larger unit letter, the point or the end follows. A larger unit
            // letter F to L is kept even when its group is all zeros.
            string zh1 = System.Text.RegularExpressions.Regex.Replace(hz, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
            // Each remaining character is mapped by its code minus '-'. So '-' gives index 0, '.'
            // index 1, digits '0' to '9' indices 3 to 12, and letters A to L indices 20 to 31.
            // That makes A become 分, B become 角, C become 拾 and F become 萬.
            string zh2 = System.Text.RegularExpressions.Regex.Replace(zh1, ".", new MatchEvaluator(m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬亿兆京垓秭穰"[m.Value[0] - '-'].ToString()));
            // When both fractional digits are zero, the regex leaves the point last, which maps to
            // 元, so 整 is appended. A total with 角 or 分 gets no suffix.
            if (zh2.EndsWith("元"))
                zh2 += "整";

            sg.DrawString(zh2, font7, redBrush2, 140, 290);
            sg.DrawString(dTotalRecAmt.ToString("N2"), font7, redBrush2, 430, 289);

            if (school_type != 1)
            {
                sg.DrawString(item.School, font7, redBrush2, 130, 320);
            }
            sg.DrawString(item.Oper1, font7, redBrush2, 346, 320);
            sg.DrawString(item.Oper2, font7, redBrush2, 600, 320);
            // The stamp is drawn last, so it lies over any school or operator text inside its
            // 160x160 box at (130, 210).
            sg.DrawImage(sourceImage3, new Rectangle(130, 210, 160, 160));

            string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

            sourceImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
            font7.Dispose();
            sg.Dispose();
            // Disposing the images releases the lock that Image.FromFile keeps on the template
            // files.
            sourceImage.Dispose();
            sourceImage3.Dispose();
        }
    }

    /// <summary>
    /// Layout for bg_type 2, 3 and 12 on the sj.jpg and yz.png templates. Layouts 3 and 12 shift
    /// the date, add the ID card and side comments, widen the fee rows and can print a configured
    /// title. bg_type 2 uses the base positions.
    /// </summary>
    private void SaveJpg2(List<BillItem> list, string serialNo)
    {
        foreach (var item in list)
        {
            string sourceFileName = Server.MapPath("~/images/sj.jpg");

            Image sourceImage = Image.FromFile(sourceFileName);
            string sourceFileName3 = Server.MapPath("~/images/yz.png");
            Image sourceImage3 = Image.FromFile(sourceFileName3);
            Graphics sg = Graphics.FromImage(sourceImage);

            // For bg_type 13 the stamp is reloaded from the item's YzUrl under images, falling
            // back to yz.png when blank.
            if (bg_type == 13)
            {
                string yzUrl = string.IsNullOrWhiteSpace(item.YzUrl) ? "yz.png" : item.YzUrl;
                sourceFileName3 = Server.MapPath("~/images/" + yzUrl);
                sourceImage3 = Image.FromFile(sourceFileName3);
            }

            SolidBrush redBrush3 = new SolidBrush(Color.FromArgb(49, 126, 243));
            Font font11 = new Font("微软雅黑", 12);

            //给图上加上文字
            int iTitleAdd = 0;
            int iTitle2Add = 0;
            if (bg_type == 3 || bg_type == 12 || bg_type == 13)
            {
                // With school_type 0, School is printed as a 楷体 title at the size and position
                // given by TitleSize, TitleX and TitleY. Each blank setting counts as 0, and a
                // size of 0 makes the Font constructor throw ArgumentException.
                if (school_type == 0)
                {
                    int iTitleSize = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleSize")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleSize"));
                    int iTitleX = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleX")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleX"));
                    int iTitleY = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleY")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleY"));

                    SolidBrush blackBrush = new SolidBrush(Color.Black);
                    Font font8 = new Font("楷体", iTitleSize);
                    sg.DrawString(string.Format("{0}", item.School), font8, blackBrush, iTitleX, iTitleY);
                }

                // Fixed shifts for these layouts: year and month move 15 pixels left and the day
                // 22. The else branch uses its own base positions with both shifts left at 0.
                iTitle2Add = -15;
                iTitleAdd = -22;

                sg.DrawString(item.Date.Year.ToString(), font11, redBrush3, 113 + iTitle2Add, 68);
                sg.DrawString(item.Date.Month.ToString(), font11, redBrush3, 175 + iTitle2Add, 68);
                sg.DrawString(item.Date.Day.ToString(), font11, redBrush3, 217 + iTitleAdd, 68);
                sg.DrawString(string.Format("{0}-{1},{2}", item.BillNo, item.Num, serialNo), font11, redBrush3, 533, 65);
                sg.DrawString(item.IdCard, font11, redBrush3, 260, 68);

                sg.DrawString(item.Comment1, font11, redBrush3, 520, 180);
                sg.DrawString(item.Comment2, font11, redBrush3, 520, 220);
            }
            else
            {
                sg.DrawString(item.Date.Year.ToString(), font11, redBrush3, 105 + iTitle2Add, 68);
                sg.DrawString(item.Date.Month.ToString(), font11, redBrush3, 180 + iTitle2Add, 68);
                sg.DrawString(item.Date.Day.ToString(), font11, redBrush3, 220 + iTitleAdd, 68);
                sg.DrawString(string.Format("{0}-{1},{2}", item.BillNo, item.Num, serialNo), font11, redBrush3, 566, 65);
            }


            sg.DrawString(item.Tip, font11, redBrush3, 166, 100);

            var rightStringFormat = new StringFormat();
            rightStringFormat.Alignment = StringAlignment.Far;

            // Row pitch is 25 plus this value: 25 for bg_type 2, 30 for 3 and 12 (rows at 158,
            // 188, 218), and iBillRowSpace for 13.
            int iPayRowTop = 0;
            if (bg_type == 3 || bg_type == 12)
            {
                iPayRowTop = 5;
            }
            else if (bg_type == 13)
            {
                iPayRowTop = iBillRowSpace - 25;
            }

            int iRow = 0;
            decimal dTotalRecAmt = 0;
            foreach (var fee in item.Items)
            {
                sg.DrawString(fee.Item1, font11, redBrush3, 66, 158 + iRow * (25 + iPayRowTop));
                sg.DrawString(fee.Item2.ToString("N2"), font11, redBrush3, 350, 158 + iRow * (25 + iPayRowTop), rightStringFormat);
                dTotalRecAmt += fee.Item2;
                ++iRow;
            }

            //数字转中文金额
            string hz = dTotalRecAmt.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");

            string zh1 = System.Text.RegularExpressions.Regex.Replace(hz, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
            string zh2 = System.Text.RegularExpressions.Regex.Replace(zh1, ".", new MatchEvaluator(m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬亿兆京垓秭穰"[m.Value[0] - '-'].ToString()));
            if (zh2.EndsWith("元"))
                zh2 += "整";

            // Layouts 3, 12 and 13 lift both totals by 6 pixels and move the numeric total 25
            // pixels right, to (405, 304).
            int iTop = 0;
            int iLeft = 0;

            if (bg_type == 3 || bg_type == 12 || bg_type == 13)
            {
                iTop = -6;
                iLeft = 25;
            }

            sg.DrawString(zh2, font11, redBrush3, 158, 310 + iTop);
            sg.DrawString(dTotalRecAmt.ToString("N2"), font11, redBrush3, 380 + iLeft, 310 + iTop);

            int iSchoolLeft = 0;
            int iOperLeft = 0;
            if (bg_type == 3 || bg_type == 12 || bg_type == 13)
            {
                iSchoolLeft = -60;
                iOperLeft = 40;
            }

            // bg_type 12 and 13 print WorkUnitName where the other layouts print School.
            if (bg_type == 12 || bg_type == 13)
            {
                sg.DrawString(item.WorkUnitName, font11, redBrush3, 158 + iSchoolLeft, 338);
            }
            else
            {
                sg.DrawString(item.School, font11, redBrush3, 175 + iSchoolLeft, 338);
            }

            sg.DrawString(item.Oper1, font11, redBrush3, 365, 338);
            sg.DrawString(item.Oper2, font11, redBrush3, 518 + iOperLeft, 338);
            // Stamp box 160x160 at (116, 219), drawn after all text.
            sg.DrawImage(sourceImage3, new Rectangle(116, 219, 160, 160));

            string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

            sourceImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
            font11.Dispose();
            sg.Dispose();
            sourceImage.Dispose();
        }
    }

    /// <summary>
    /// Layout for bg_type 4 and 14, drawn in the configured BillFont. bg_type 4 uses fixed
    /// positions, a fixed stamp box and the ID card and side comments. bg_type 14 prints a
    /// name-only Tip, a bill number without Num or serial, fee rows at the configured spacing and
    /// the configured stamp rectangle.
    /// </summary>
    private void SaveJpg4(List<BillItem> list, string serialNo)
    {
        foreach (var item in list)
        {
            string sourceFileName = Server.MapPath("~/images/sj.jpg");

            Image sourceImage = Image.FromFile(sourceFileName);
            string sourceFileName3 = Server.MapPath("~/images/yz.png");
            Image sourceImage3 = Image.FromFile(sourceFileName3);
            Graphics sg = Graphics.FromImage(sourceImage);

            //给图上加上文字
            SolidBrush redBrush2 = new SolidBrush(Color.FromArgb(49, 126, 243));
            Font font7 = new Font(strFont, 10);

            int iTitleAdd = 0;
            int iTitle2Add = 0;
            if (bg_type == 4)
            {
                iTitleAdd = 12;
                iTitle2Add = 0;
                sg.DrawString(item.Date.Year.ToString(), font7, redBrush2, 125 + iTitleAdd, 55);
                sg.DrawString(item.Date.Month.ToString(), font7, redBrush2, 205 + iTitleAdd, 55);
                sg.DrawString(item.Date.Day.ToString(), font7, redBrush2, 275 + iTitle2Add, 55);
                sg.DrawString(string.Format("{0}-{1},{2}", item.BillNo, item.Num, serialNo), font7, redBrush2, 626, 35);
                sg.DrawString(item.IdCard, font7, redBrush2, 260, 55);

                sg.DrawString(item.GetComment(item.Comment1, 9), font7, redBrush2, 630, 180);
                sg.DrawString(item.Comment2, font7, redBrush2, 630, 220);
                sg.DrawString(item.Tip, font7, redBrush2, 166, 80);
            }
            else if (bg_type == 14)
            {
                sg.DrawString(item.Date.Year.ToString(), font7, redBrush2, 470 + iTitleAdd, 43);
                sg.DrawString(item.Date.Month.ToString(), font7, redBrush2, 535 + iTitleAdd, 43);
                sg.DrawString(item.Date.Day.ToString(), font7, redBrush2, 575 + iTitle2Add, 43);
                // bg_type 14 prints only BillNo as the receipt number.
                sg.DrawString(string.Format("{0}", item.BillNo), font7, redBrush2, 546, 22);
                sg.DrawString(item.Tip, font7, redBrush2, 110, 43);
            }

            var rightStringFormat = new StringFormat();
            rightStringFormat.Alignment = StringAlignment.Far;

            int iPayRowTop = 0;
            int iPayRowCount = 0;
            decimal dTotalRecAmt = 0;
            // bg_type 4 places fee rows 14 pixels apart. With ten or more lines the font drops to
            // 8 points and the pitch to 12, so the tenth line lands at 132 + 9 × 12 = 240 instead
            // of 132 + 9 × 14 = 258.
            if (bg_type == 4)
            {
                iPayRowTop = -11;
                if (item.Items.Count >= 10)
                {
                    font7 = new Font("微软雅黑", 8);
                    iPayRowTop = -13;
                }
                foreach (var fee in item.Items)
                {
                    sg.DrawString(fee.Item1, font7, redBrush2, 106, 132 + iPayRowCount * (25 + iPayRowTop));
                    sg.DrawString(fee.Item2.ToString("N2"), font7, redBrush2, 490, 132 + iPayRowCount * (25 + iPayRowTop), rightStringFormat);
                    dTotalRecAmt += fee.Item2;
                    ++iPayRowCount;
                }

                // After the list, font7 becomes a 10-point 微软雅黑 font for the totals and names
                // below.
                if (item.Items.Count >= 10)
                {
                    font7 = new Font("微软雅黑", 10);
                    iPayRowTop = -11;
                }
            }
            else if (bg_type == 14)
            {
                // The pitch equals iBillRowSpace, because 25 is added back in the y formula. Rows
                // start at y = 99.
                iPayRowTop = iBillRowSpace - 25;
                foreach (var fee in item.Items)
                {
                    sg.DrawString(fee.Item1, font7, redBrush2, 126, 99 + iPayRowCount * (25 + iPayRowTop));
                    sg.DrawString(fee.Item2.ToString("N2"), font7, redBrush2, 420, 99 + iPayRowCount * (25 + iPayRowTop), rightStringFormat);
                    dTotalRecAmt += fee.Item2;
                    ++iPayRowCount;
                }
            }


            //数字转中文金额
            string hz = dTotalRecAmt.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");

            string zh1 = System.Text.RegularExpressions.Regex.Replace(hz, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
            string zh2 = System.Text.RegularExpressions.Regex.Replace(zh1, ".", new MatchEvaluator(m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬亿兆京垓秭穰"[m.Value[0] - '-'].ToString()));
            if (zh2.EndsWith("元"))
                zh2 += "整";


            int iTop = 0;
            int iLeft = 0;

            if (bg_type == 4)
            {
                iTop = -6;
                iLeft = 25;
                sg.DrawString(zh2, font7, redBrush2, 266, 336 + iTop);
                sg.DrawString(dTotalRecAmt.ToString("N2"), font7, redBrush2, 480 + iLeft, 336 + iTop);
            }
            else if (bg_type == 14)
            {
                sg.DrawString(zh2, font7, redBrush2, 160, 259);
                sg.DrawString(dTotalRecAmt.ToString("N2"), font7, redBrush2, 430, 259);
            }


            int iSchoolLeft = 0;
            int iOperLeft = 0;
            if (bg_type == 4)
            {
                iSchoolLeft = 60;
                iOperLeft = 100;
                sg.DrawString(item.School, font7, redBrush2, 175 + iSchoolLeft, 358);
                sg.DrawString(item.Oper1, font7, redBrush2, 418, 358);
                sg.DrawString(item.Oper2, font7, redBrush2, 518 + iOperLeft, 358);
                sg.DrawImage(sourceImage3, new Rectangle(136, 239, 160, 160));
            }
            else if (bg_type == 14)
            {
                // An empty string is drawn where the school would go, so bg_type 14 prints no
                // school name.
                sg.DrawString("", font7, redBrush2, 130 + iSchoolLeft, 282);
                sg.DrawString(item.Oper1, font7, redBrush2, 279, 282);
                sg.DrawString(item.Oper2, font7, redBrush2, 468 + iOperLeft, 282);
                // The stamp uses the configured rectangle, not the fixed box of bg_type 4.
                sg.DrawImage(sourceImage3, new Rectangle(iYzX, iYzY, iYzW, iYzH));
            }

            string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

            sourceImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
            font7.Dispose();
            sg.Dispose();
            sourceImage.Dispose();
        }
    }

    private void SaveJpg5(List<BillItem> list, string serialNo)
    {
        foreach (var item in list)
        {
            string sourceFileName = Server.MapPath("~/images/sj.jpg");

            Image sourceImage = Image.FromFile(sourceFileName);
            string sourceFileName3 = Server.MapPath("~/images/yz.png");
            Image sourceImage3 = Image.FromFile(sourceFileName3);
            Graphics sg = Graphics.FromImage(sourceImage);

            //学校抬头
            if (school_type != 1)
            {
                if (school_type == 2)
                {
                    SolidBrush blackBrush = new SolidBrush(Color.Black);
                    Font font8 = new Font("楷体", 19);
                    sg.DrawString(string.Format("{0}专用收据", item.School), font8, blackBrush, 300, 26);
                }
                else
                {
                    SolidBrush blackBrush = new SolidBrush(Color.FromArgb(111, 106, 110));
                    Font font8 = new Font("微软雅黑", 16);
                    sg.DrawString(string.Format("{0}专用收据", item.School), font8, blackBrush, 300, 10);
                }
            }

            //给图上加上文字
            SolidBrush redBrush2 = new SolidBrush(Color.FromArgb(49, 126, 243));
            Font font7 = new Font("微软雅黑", 10);

            int iTitleAdd = 0;
            int iTitle2Add = 0;
            if (bg_type == 4)
            {
                iTitleAdd = 12;
                iTitle2Add = 0;
            }
            sg.DrawString(item.Date.Year.ToString(), font7, redBrush2, 125 + iTitleAdd, 57);
            sg.DrawString(item.Date.Month.ToString(), font7, redBrush2, 205 + iTitleAdd, 57);
            sg.DrawString(item.Date.Day.ToString(), font7, redBrush2, 275 + iTitle2Add, 57);
            sg.DrawString(string.Format("{0}-{1},{2}", item.BillNo, item.Num, serialNo), font7, redBrush2, 665, 50);
            if (bg_type == 4)
            {
                sg.DrawString(item.IdCard, font7, redBrush2, 260, 55);

                sg.DrawString(item.GetComment(item.Comment1, 9), font7, redBrush2, 630, 180);
                sg.DrawString(item.Comment2, font7, redBrush2, 630, 220);
            }
            sg.DrawString(item.Tip, font7, redBrush2, 166, 82);

            var rightStringFormat = new StringFormat();
            rightStringFormat.Alignment = StringAlignment.Far;

            int iPayRowTop = 0;
            if (bg_type == 4)
            {
                iPayRowTop = -11;
            }

            int iRow = 0;
            decimal dTotalRecAmt = 0;

            // Ten or more fee lines switch to an 8-point font and a 12 pixel pitch so the list
            // fits. The tenth line then sits at 142 + 9 × 12 = 250.
            if (item.Items.Count >= 10)
            {
                font7 = new Font("微软雅黑", 8);
                iPayRowTop = -13;
            }

            foreach (var fee in item.Items)
            {
                sg.DrawString(fee.Item1, font7, redBrush2, 106, 142 + iRow * (25 + iPayRowTop));
                sg.DrawString(fee.Item2.ToString("N2"), font7, redBrush2, 490, 142 + iRow * (25 + iPayRowTop), rightStringFormat);
                dTotalRecAmt += fee.Item2;
                ++iRow;
            }

            if (item.Items.Count >= 10)
            {
                font7 = new Font("微软雅黑", 10);
                iPayRowTop = -11;
            }

            //数字转中文金额
            string hz = dTotalRecAmt.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");

            string zh1 = System.Text.RegularExpressions.Regex.Replace(hz, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
            string zh2 = System.Text.RegularExpressions.Regex.Replace(zh1, ".", new MatchEvaluator(m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬亿兆京垓秭穰"[m.Value[0] - '-'].ToString()));
            if (zh2.EndsWith("元"))
                zh2 += "整";

            int iTop = 0;
            int iLeft = 0;

            if (bg_type == 4)
            {
                iTop = -6;
                iLeft = 25;
            }

            // Uppercase total at (270, 328) and numeric total at (495, 329), since both offsets
            // stay 0 for bg_type 5.
            sg.DrawString(zh2, font7, redBrush2, 270, 328 + iTop);
            sg.DrawString(dTotalRecAmt.ToString("N2"), font7, redBrush2, 495 + iLeft, 329 + iTop);

            int iSchoolLeft = 0;
            if (bg_type == 4)
            {
                iSchoolLeft = 100;
            }

            // Comment1 is drawn as it is. Comment2 goes through GetComment with a length of 11.
            sg.DrawString(item.Comment1, font7, redBrush2, 630, 158);
            sg.DrawString(item.GetComment(item.Comment2, 11), font7, redBrush2, 630, 188);
            sg.DrawString(item.Oper1, font7, redBrush2, 428, 358);
            sg.DrawString(item.Oper2, font7, redBrush2, 628 + iSchoolLeft, 358);
            sg.DrawImage(sourceImage3, new Rectangle(156, 279, 200, 145));

            string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

            sourceImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
            font7.Dispose();
            sg.Dispose();
            sourceImage.Dispose();
        }
    }

    /// <summary>
    /// Layout for bg_type 6 to 10. Unlike SaveJpg5, it takes the template and stamp images from the
    /// item's BillUrl and YzUrl when set. It also supports a configured title for school_type 3 and
    /// spaces fee rows by 25 plus BillRowSpace.
    /// </summary>
    private void SaveJpg6(List<BillItem> list, string serialNo)
    {
        foreach (var item in list)
        {
            // BillUrl and YzUrl are file names relative to images, and blank values fall back to
            // sj.jpg and yz.png. A name that does not exist makes Image.FromFile throw
            // FileNotFoundException.
            string billFileName = string.IsNullOrWhiteSpace(item.BillUrl) ? "sj.jpg" : item.BillUrl;
            string sourceFileName = Server.MapPath("~/images/" + billFileName);

            Image sourceImage = Image.FromFile(sourceFileName);
            string yzFileName = string.IsNullOrWhiteSpace(item.YzUrl) ? "yz.png" : item.YzUrl;
            string sourceFileName3 = Server.MapPath("~/images/" + yzFileName);
            Image sourceImage3 = Image.FromFile(sourceFileName3);
            Graphics sg = Graphics.FromImage(sourceImage);

            //学校抬头
            if (school_type != 1)
            {
                if (school_type == 2)
                {
                    SolidBrush blackBrush = new SolidBrush(Color.Black);
                    Font font8 = new Font("楷体", 19);
                    sg.DrawString(string.Format("{0}专用收据", item.School), font8, blackBrush, 300, 26);
                }
                else if (school_type == 3)
                {
                    // Same configured title as in SaveJpg2: blank settings count as 0, and a size
                    // of 0 makes the Font constructor throw.
                    int iTitleSize = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleSize")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleSize"));
                    int iTitleX = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleX")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleX"));
                    int iTitleY = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleY")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleY"));

                    SolidBrush blackBrush3 = new SolidBrush(Color.Black);
                    Font font9 = new Font("楷体", iTitleSize);
                    sg.DrawString(string.Format("{0}", item.School), font9, blackBrush3, iTitleX, iTitleY);
                }
                else
                {
                    SolidBrush blackBrush = new SolidBrush(Color.FromArgb(111, 106, 110));
                    Font font8 = new Font("微软雅黑", 16);
                    sg.DrawString(string.Format("{0}专用收据", item.School), font8, blackBrush, 300, 10);
                }
            }

            //给图上加上文字
            SolidBrush redBrush2 = new SolidBrush(Color.FromArgb(49, 126, 243));
            Font font7 = new Font("微软雅黑", 10);

            int iTitleAdd = 0;
            int iTitle2Add = 0;
            if (bg_type == 4)
            {
                iTitleAdd = 12;
                iTitle2Add = 0;
            }
            sg.DrawString(item.Date.Year.ToString(), font7, redBrush2, 125 + iTitleAdd, 57);
            sg.DrawString(item.Date.Month.ToString(), font7, redBrush2, 205 + iTitleAdd, 57);
            sg.DrawString(item.Date.Day.ToString(), font7, redBrush2, 275 + iTitle2Add, 57);
            sg.DrawString(string.Format("{0}-{1},{2}", item.BillNo, item.Num, serialNo), font7, redBrush2, 665, 50);
            if (bg_type == 4)
            {
                sg.DrawString(item.IdCard, font7, redBrush2, 260, 55);

                sg.DrawString(item.GetComment(item.Comment1, 9), font7, redBrush2, 630, 180);
                sg.DrawString(item.Comment2, font7, redBrush2, 630, 220);
            }
            sg.DrawString(item.Tip, font7, redBrush2, 166, 82);

            var rightStringFormat = new StringFormat();
            rightStringFormat.Alignment = StringAlignment.Far;

            // Pitch is 25 plus BillRowSpace, so a value of 5 gives rows at 142, 172, 202. Ten or
            // more lines override this with a 12 pixel pitch.
            int iPayRowTop = iBillRowSpace;
            if (bg_type == 4)
            {
                iPayRowTop = -11;
            }

            int iRow = 0;
            decimal dTotalRecAmt = 0;

            if (item.Items.Count >= 10)
            {
                font7 = new Font("微软雅黑", 8);
                iPayRowTop = -13;
            }

            foreach (var fee in item.Items)
            {
                sg.DrawString(fee.Item1, font7, redBrush2, 106, 142 + iRow * (25 + iPayRowTop));
                sg.DrawString(fee.Item2.ToString("N2"), font7, redBrush2, 490, 142 + iRow * (25 + iPayRowTop), rightStringFormat);
                dTotalRecAmt += fee.Item2;
                ++iRow;
            }

            if (item.Items.Count >= 10)
            {
                font7 = new Font("微软雅黑", 10);
                iPayRowTop = -11;
            }

            //数字转中文金额
            string hz = dTotalRecAmt.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");

            string zh1 = System.Text.RegularExpressions.Regex.Replace(hz, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
            string zh2 = System.Text.RegularExpressions.Regex.Replace(zh1, ".", new MatchEvaluator(m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬亿兆京垓秭穰"[m.Value[0] - '-'].ToString()));
            if (zh2.EndsWith("元"))
                zh2 += "整";

            int iTop = 0;
            int iLeft = 0;

            if (bg_type == 4)
            {
                iTop = -6;
                iLeft = 25;
            }

            sg.DrawString(zh2, font7, redBrush2, 270, 328 + iTop);
            sg.DrawString(dTotalRecAmt.ToString("N2"), font7, redBrush2, 495 + iLeft, 329 + iTop);

            int iSchoolLeft = 0;
            if (bg_type == 4)
            {
                iSchoolLeft = 100;
            }
            // bg_type 7, 8 and 10 shorten Comment1 with GetComment and RemarksLength and draw it
            // higher, at y = 138. bg_type 6 and 9 draw it whole at y = 158.
            if (bg_type == 7 || bg_type == 8 || bg_type == 10)
            {
                sg.DrawString(item.GetComment(item.Comment1, iRemarksLength), font7, redBrush2, 630, 138);
            }
            else
            {
                sg.DrawString(item.Comment1, font7, redBrush2, 630, 158);
            }

            sg.DrawString(item.GetComment(item.Comment2, 11), font7, redBrush2, 630, 188);
            sg.DrawString(item.Oper1, font7, redBrush2, 428, 358);
            sg.DrawString(item.Oper2, font7, redBrush2, 628 + iSchoolLeft, 358);
            // Stamp box 200x145 at (156, 279), loaded from the item's YzUrl or yz.png.
            sg.DrawImage(sourceImage3, new Rectangle(156, 279, 200, 145));

            string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

            sourceImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
            font7.Dispose();
            sg.Dispose();
            sourceImage.Dispose();
        }
    }

    /// <summary>
    /// Layout for bg_type 11. An item whose ItemFee is not 代收费 is drawn as a receipt with term,
    /// parent phone, payment method and the configured stamp rectangle. An item whose ItemFee is
    /// 代收费 is drawn on images/card.png instead, with bill number, name, class, date and total only.
    /// </summary>
    private void SaveJpg7(List<BillItem> list, string serialNo)
    {
        foreach (var item in list)
        {
            // ItemFee holds the latest fee name GenBillJpeg recorded for the group, so that one
            // line decides the template for the whole item. The != comparison is ordinal.
            if (item.ItemFee != "代收费")
            {
                IsAgFee = false;

                string billFileName = string.IsNullOrWhiteSpace(item.BillUrl) ? "sj.jpg" : item.BillUrl;
                string sourceFileName = Server.MapPath("~/images/" + billFileName);

                Image sourceImage = Image.FromFile(sourceFileName);
                string yzFileName = string.IsNullOrWhiteSpace(item.YzUrl) ? "yz.png" : item.YzUrl;
                string sourceFileName3 = Server.MapPath("~/images/" + yzFileName);
                Image sourceImage3 = Image.FromFile(sourceFileName3);
                Graphics sg = Graphics.FromImage(sourceImage);

                //学校抬头
                if (school_type != 1)
                {
                    if (school_type == 2)
                    {
                        SolidBrush blackBrush = new SolidBrush(Color.Black);
                        Font font8 = new Font("楷体", 19);
                        sg.DrawString(string.Format("{0}专用收据", item.School), font8, blackBrush, 300, 26);
                    }
                    else if (school_type == 3)
                    {
                        int iTitleSize = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleSize")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleSize"));
                        int iTitleX = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleX")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleX"));
                        int iTitleY = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleY")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleY"));

                        SolidBrush blackBrush3 = new SolidBrush(Color.Black);
                        Font font9 = new Font("楷体", iTitleSize);
                        sg.DrawString(string.Format("{0}", item.School), font9, blackBrush3, iTitleX, iTitleY);
                    }
                    else
                    {
                        SolidBrush blackBrush = new SolidBrush(Color.FromArgb(111, 106, 110));
                        Font font8 = new Font("微软雅黑", 16);
                        sg.DrawString(string.Format("{0}专用收据", item.School), font8, blackBrush, 300, 10);
                    }
                }

                //给图上加上文字
                SolidBrush redBrush2 = new SolidBrush(Color.FromArgb(49, 126, 243));
                Font font7 = new Font("微软雅黑", 10);

                int iTitleAdd = 0;
                int iTitle2Add = 0;
                if (bg_type == 4)
                {
                    iTitleAdd = 12;
                    iTitle2Add = 0;
                }
                // StuTerm, ParentTel and PayType are filled by GenBillJpeg only when school_type
                // is 1.
                sg.DrawString(item.StuTerm, font7, redBrush2, 80 + iTitleAdd, 59);
                sg.DrawString(item.Date.Year.ToString(), font7, redBrush2, 425 + iTitleAdd, 63);
                sg.DrawString(item.Date.Month.ToString(), font7, redBrush2, 505 + iTitleAdd, 63);
                sg.DrawString(item.Date.Day.ToString(), font7, redBrush2, 565 + iTitle2Add, 63);
                sg.DrawString(string.Format("{0}-{1},{2}", item.BillNo, item.Num, serialNo), font7, redBrush2, 520, 40);
                if (bg_type == 4)
                {
                    sg.DrawString(item.IdCard, font7, redBrush2, 260, 55);

                    sg.DrawString(item.GetComment(item.Comment1, 9), font7, redBrush2, 630, 180);
                    sg.DrawString(item.Comment2, font7, redBrush2, 630, 220);
                }
                sg.DrawString(item.Tip, font7, redBrush2, 166, 90);
                sg.DrawString(item.ParentTel, font7, redBrush2, 530, 90);

                var rightStringFormat = new StringFormat();
                rightStringFormat.Alignment = StringAlignment.Far;

                // Same pitch rule as SaveJpg6: 25 plus BillRowSpace, or 12 pixels once there are
                // ten or more lines.
                int iPayRowTop = iBillRowSpace;
                if (bg_type == 4)
                {
                    iPayRowTop = -11;
                }

                int iRow = 0;
                decimal dTotalRecAmt = 0;

                if (item.Items.Count >= 10)
                {
                    font7 = new Font("微软雅黑", 8);
                    iPayRowTop = -13;
                }

                foreach (var fee in item.Items)
                {
                    sg.DrawString(fee.Item1, font7, redBrush2, 106, 142 + iRow * (25 + iPayRowTop));
                    // Amounts are right-aligned at x = 480 here, 10 pixels left of the other wide
                    // layouts.
                    sg.DrawString(fee.Item2.ToString("N2"), font7, redBrush2, 480, 142 + iRow * (25 + iPayRowTop), rightStringFormat);
                    dTotalRecAmt += fee.Item2;
                    ++iRow;
                }

                if (item.Items.Count >= 10)
                {
                    font7 = new Font("微软雅黑", 10);
                    iPayRowTop = -11;
                }

                //数字转中文金额
                string hz = dTotalRecAmt.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");

                string zh1 = System.Text.RegularExpressions.Regex.Replace(hz, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
                string zh2 = System.Text.RegularExpressions.Regex.Replace(zh1, ".", new MatchEvaluator(m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬亿兆京垓秭穰"[m.Value[0] - '-'].ToString()));
                if (zh2.EndsWith("元"))
                    zh2 += "整";

                int iTop = 0;

                if (bg_type == 4)
                {
                    iTop = -6;
                }

                sg.DrawString(zh2, font7, redBrush2, 170, 196 + iTop);
                // Here the numeric total is prefixed with ￥ and drawn at a fixed height that
                // ignores iTop.
                sg.DrawString("￥" + dTotalRecAmt.ToString("N2"), font7, redBrush2, 536, 197);
                sg.DrawString(item.PayType, font7, redBrush2, 80, 253 + iTop);

                // Only bg_type 11 reaches this method from GenBillJpeg, so the remark is shortened
                // with RemarksLength and drawn at (168, 220).
                if (bg_type == 7 || bg_type == 8 || bg_type == 11)
                {
                    sg.DrawString(item.GetComment(item.Comment1, iRemarksLength), font7, redBrush2, 168, 220);
                }
                else
                {
                    sg.DrawString(item.Comment1, font7, redBrush2, 630, 158);
                }

                sg.DrawString(item.GetComment(item.Comment2, 11), font7, redBrush2, 630, 188);
                sg.DrawString(item.Oper2, font7, redBrush2, 502, 280);
                // The configured stamp rectangle is drawn last, over the operator text if the two
                // overlap.
                sg.DrawImage(sourceImage3, new Rectangle(iYzX, iYzY, iYzW, iYzH));

                string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

                sourceImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
                font7.Dispose();
                sg.Dispose();
                sourceImage.Dispose();
            }
            else
            {
                IsAgFee = true;

                // The card template is always images/card.png, regardless of BillUrl.
                string iccardFileName = "card.png";
                string sourceCardFileName = Server.MapPath("~/images/" + iccardFileName);

                Image iccardImage = Image.FromFile(sourceCardFileName);
                Graphics gsg = Graphics.FromImage(iccardImage);

                //给图上加上文字
                SolidBrush redBrush2 = new SolidBrush(Color.FromArgb(49, 126, 243));
                Font font7 = new Font("微软雅黑", 10);
                gsg.DrawString(string.Format("{0}", item.BillNo), font7, redBrush2, 260, 88);
                gsg.DrawString(string.Format("{0}", item.StuName), font7, redBrush2, 92, 187);
                gsg.DrawString(string.Format("{0}", item.StuClass), font7, redBrush2, 92, 236);

                // Date.ToString() uses the server's current culture, so the printed date and time
                // format follows it.
                gsg.DrawString(item.Date.ToString(), font7, redBrush2, 132, 288);

                var rightStringFormat = new StringFormat();
                rightStringFormat.Alignment = StringAlignment.Far;

                int iRow = 0;
                decimal dTotalRecAmt = 0;

                // The fee lines are only summed for the card, not listed.
                foreach (var fee in item.Items)
                {
                    dTotalRecAmt += fee.Item2;
                    ++iRow;
                }

                gsg.DrawString("￥" + dTotalRecAmt.ToString("N2"), font7, redBrush2, 132, 339);

                string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

                // The card is saved under the same BillNo-Num.jpg naming as a receipt, so a later
                // receipt with the same name replaces it.
                iccardImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
                font7.Dispose();
                gsg.Dispose();
                iccardImage.Dispose();
            }
        }
    }

    /// <summary>
    /// Layout for bg_type 13 on a larger template. It prints student details, ID card, Tip, the
    /// recruiting teacher, a shortened remark, both totals with the payment method, the payee and a
    /// stamp in the configured rectangle. Fee lines are only summed, not listed, and the receipt
    /// number leaves out the serial.
    /// </summary>
    private void SaveJpg8(List<BillItem> list, string serialNo)
    {
        foreach (var item in list)
        {
            string sourceFileName = Server.MapPath("~/images/sj.jpg");

            Image sourceImage = Image.FromFile(sourceFileName);
            string sourceFileName3 = Server.MapPath("~/images/yz.png");
            Image sourceImage3 = Image.FromFile(sourceFileName3);
            Graphics sg = Graphics.FromImage(sourceImage);

            // GenBillJpeg sends only bg_type 13 here, so the stamp is the row's stamp file when
            // given and yz.png otherwise.
            if (bg_type == 13)
            {
                string yzUrl = string.IsNullOrWhiteSpace(item.YzUrl) ? "yz.png" : item.YzUrl;
                sourceFileName3 = Server.MapPath("~/images/" + yzUrl);
                sourceImage3 = Image.FromFile(sourceFileName3);
            }

            SolidBrush redBrush3 = new SolidBrush(Color.FromArgb(49, 126, 243));
            Font font11 = new Font("微软雅黑", 12);

            //给图上加上文字
            if (school_type == 0)
            {
                // Title from the TitleSize, TitleX and TitleY settings when school_type is 0.
                // Blank settings count as 0, and a size of 0 makes the Font constructor throw.
                int iTitleSize = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleSize")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleSize"));
                int iTitleX = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleX")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleX"));
                int iTitleY = string.IsNullOrWhiteSpace(PubUnit.ConfigHelper.GetValue("TitleY")) ? 0 : Convert.ToInt32(PubUnit.ConfigHelper.GetValue("TitleY"));

                SolidBrush blackBrush = new SolidBrush(Color.Black);
                Font font8 = new Font("楷体", iTitleSize);
                sg.DrawString(string.Format("{0}", item.School), font8, blackBrush, iTitleX, iTitleY);
            }

            int iTitleAdd = 0;
            int iTitle2Add = 0;
            // Year and month shift 15 pixels left and the day 22, the same offsets SaveJpg2 uses
            // for layouts 3, 12 and 13, applied to wider base positions.
            iTitle2Add = -15;
            iTitleAdd = -22;

            sg.DrawString(item.Date.Year.ToString(), font11, redBrush3, 193 + iTitle2Add, 105);
            sg.DrawString(item.Date.Month.ToString(), font11, redBrush3, 315 + iTitle2Add, 105);
            sg.DrawString(item.Date.Day.ToString(), font11, redBrush3, 430 + iTitleAdd, 105);
            sg.DrawString(string.Format("{0}-{1}", item.BillNo, item.Num), font11, redBrush3, 903, 110);

            sg.DrawString(item.StuName, font11, redBrush3, 130, 195);
            sg.DrawString(item.StuSex, font11, redBrush3, 270, 195);
            sg.DrawString(item.ParentTel, font11, redBrush3, 370, 195);
            // StuQQ carries the 学号 column copied in GenBillJpeg.
            sg.DrawString(item.StuQQ, font11, redBrush3, 770, 195);

            sg.DrawString(item.IdCard, font11, redBrush3, 130, 238);
            sg.DrawString(item.Tip, font11, redBrush3, 130, 285);

            sg.DrawString(item.ZsTeacher, font11, redBrush3, 260, 368);
            sg.DrawString(item.ZsTeacherTel, font11, redBrush3, 740, 368);

            // The remark is shortened with GetComment and RemarksLength before drawing.
            sg.DrawString(item.GetComment(item.Comment1, iRemarksLength), font11, redBrush3, 260, 455);

            var rightStringFormat = new StringFormat();
            rightStringFormat.Alignment = StringAlignment.Far;

            int iRow = 0;
            decimal dTotalRecAmt = 0;
            foreach (var fee in item.Items)
            {
                dTotalRecAmt += fee.Item2;
                ++iRow;
            }

            //数字转中文金额
            string hz = dTotalRecAmt.ToString("#L#E#D#C#K#E#D#C#J#E#D#C#I#E#D#C#H#E#D#C#G#E#D#C#F#E#D#C#.0B0A");

            string zh1 = System.Text.RegularExpressions.Regex.Replace(hz, "((?<=-|^)[^1-9]*)|((?'z'0)[0A-E]*((?=[1-9])|(?'-z'(?=[F-L\\.]|$))))|((?'b'[F-L])(?'z'0)[0A-L]*((?=[1-9])|(?'-z'(?=[\\.]|$))))", "${b}${z}");
            string zh2 = System.Text.RegularExpressions.Regex.Replace(zh1, ".", new MatchEvaluator(m => "负元空零壹贰叁肆伍陆柒捌玖空空空空空空空分角拾佰仟萬亿兆京垓秭穰"[m.Value[0] - '-'].ToString()));
            if (zh2.EndsWith("元"))
                zh2 += "整";

            int iTop = 0;
            int iLeft = 0;

            // With these fixed offsets, the uppercase total is drawn at (293, 327) and the numeric
            // total at (750, 327).
            iTop = 17;
            iLeft = 365;

            sg.DrawString(zh2, font11, redBrush3, 293, 310 + iTop);
            sg.DrawString(dTotalRecAmt.ToString("N2"), font11, redBrush3, 385 + iLeft, 310 + iTop);

            sg.DrawString(item.PayType, font11, redBrush3, 920, 310 + iTop);

            sg.DrawString(item.Oper1, font11, redBrush3, 740, 415);
            sg.DrawImage(sourceImage3, new Rectangle(iYzX, iYzY, iYzW, iYzH));

            string file = string.Format("{0}-{1}.jpg", item.BillNo, item.Num);

            sourceImage.Save(Server.MapPath("~") + string.Format("/images/bill/{0}", file), System.Drawing.Imaging.ImageFormat.Jpeg);
            font11.Dispose();
            sg.Dispose();
            sourceImage.Dispose();
        }
    }

    /// <summary>
    /// 下载文件
    /// </summary>
    private void FileDownload(string fileName, string downName)
    {
        // Streams the file as an attachment: unbuffered output, octet-stream type, the encoded
        // download name and the exact length. Response.End throws ThreadAbortException to stop the
        // request, so nothing after the call in Page_Load runs.
        FileInfo fileInfo = new FileInfo(fileName);

        // Clear and ClearHeaders drop anything the page already produced, so only the file bytes
        // are sent.
        Response.Clear();
        Response.ClearHeaders();
        Response.Buffer = false;
        Response.ContentType = "application/octet-stream";
        // UrlEncode turns spaces into + and non-ASCII characters into UTF-8 %XX sequences, so the
        // suggested name arrives percent-encoded.
        Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(downName, Encoding.UTF8));
        // FileInfo.Length throws FileNotFoundException when the file does not exist, so a missing
        // image fails here before any bytes are written.
        Response.AppendHeader("Content-Length", fileInfo.Length.ToString());
        Response.WriteFile(fileInfo.FullName);
        Response.Flush();
        Response.End();
    }
}
