/*
 * Serves an admission-notice image on a mobile page in one of two ways. When the query key "t" is
 * present, it streams an existing JPEG from images/tzs as a download. Otherwise it builds the
 * notice for the student in "sId". The build path takes drawing positions and an RGB colour from
 * the NotificationData.xml entry whose ID equals the configured notice type, fills the text from
 * the Notification table, and passes the model to SaveJpg1 or SaveJpg2. Those methods draw onto a
 * template and save "{type}-{StuId}.jpg" into the same folder the download branch reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

public partial class Phone_My_Notification : System.Web.UI.Page
{
    #region 属性
    /// <summary>
    /// 当前注册号
    /// </summary>
    protected string StuId = string.Empty;
    /// <summary>
    /// 通知书类型
    /// </summary>
    protected string TzsType = ConfigHelper.GetValue("tzsType");

    #endregion

    /// <summary>
    /// Response.Redirect with a single argument ends the response, so each redirect below stops the
    /// rest of Page_Load.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The model stays empty when no XML entry or database row matches, which leaves StuId null
        // for the check further down.
        Notification model = new Notification();
        string downPath = Request.QueryString["t"];
        //安全模式：注册号须为当前登录用户绑定的学生
        string strIsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
        // A missing or blank setting becomes "0", and "0" is the value under which the ownership
        // checks below run.
        strIsSafeModeUse = !string.IsNullOrWhiteSpace(strIsSafeModeUse) ? strIsSafeModeUse : "0";
        if (!string.IsNullOrEmpty(downPath))
        {
            // For t = "1-12345.jpg" this gives "1-12345", and the Substring after the first '-'
            // yields "12345", the id part of the name SaveJpg builds. With no '-', IndexOf returns
            // -1 and the whole name is used.
            string downStuId = Path.GetFileNameWithoutExtension(downPath);
            if (strIsSafeModeUse == "0" && !new DAL().IsUsers(downStuId.Substring(downStuId.IndexOf('-') + 1), Utility.SessionUtil.GetCurrentUser()))
            {
                Response.Redirect("/phone/default.aspx");
            }
            // Only the file-name part of t is kept, so the path always points into images/tzs. The
            // raw t value is still sent as the client-side name.
            string pathname = Server.MapPath("~") + string.Format("/images/tzs/{0}", Path.GetFileName(downPath));
            FileDownload(pathname, downPath);
            // Skips the rendering code; the download branch never builds an image.
            return;
        }
        else
        {
            StuId = Request.QueryString["sId"];
            if (string.IsNullOrEmpty(StuId))
            {
                // An empty sId goes to the error page with an empty info value.
                Response.Redirect("/Phone/My/Notification_Err.aspx?info=");
            }
            if (strIsSafeModeUse == "0" && !new DAL().IsUsers(StuId, Utility.SessionUtil.GetCurrentUser()))
            {
                Response.Redirect("/phone/default.aspx");
            }
            try
            {
                // Each child of the root must carry ID plus every coordinate and colour element
                // read below as an integer. A missing element or a non-numeric value throws, and
                // the catch only logs it.
                string notifxmlpath = Server.MapPath("~/NotificationData.xml");
                XElement notifxml = XElement.Load(notifxmlpath);
                IEnumerable<XElement> notifList = from ele in notifxml.Elements()
                                                  select ele;

                // There is no break, so if several entries share the configured ID, the last one's
                // values are kept.
                foreach (var item in notifList)
                {
                    if (item.Element("ID").Value == TzsType)
                    {
                        model.StuIdX = Convert.ToInt32(item.Element("StuIdX").Value);
                        model.StuIdY = Convert.ToInt32(item.Element("StuIdY").Value);
                        model.TermX = Convert.ToInt32(item.Element("TermX").Value);
                        model.TermY = Convert.ToInt32(item.Element("TermY").Value);
                        model.LevelX = Convert.ToInt32(item.Element("LevelX").Value);
                        model.LevelY = Convert.ToInt32(item.Element("LevelY").Value);
                        model.LevelX1 = Convert.ToInt32(item.Element("LevelX1").Value);
                        model.LevelY1 = Convert.ToInt32(item.Element("LevelY1").Value);
                        model.LevelX2 = Convert.ToInt32(item.Element("LevelX2").Value);
                        model.LevelY2 = Convert.ToInt32(item.Element("LevelY2").Value);
                        model.NameX = Convert.ToInt32(item.Element("NameX").Value);
                        model.NameY = Convert.ToInt32(item.Element("NameY").Value);
                        model.BegTimeX = Convert.ToInt32(item.Element("BegTimeX").Value);
                        model.BegTimeY = Convert.ToInt32(item.Element("BegTimeY").Value);
                        model.BegTimeYearX = Convert.ToInt32(item.Element("BegTimeYearX").Value);
                        model.BegTimeYearY = Convert.ToInt32(item.Element("BegTimeYearY").Value);
                        model.BegTimeMonthX = Convert.ToInt32(item.Element("BegTimeMonthX").Value);
                        model.BegTimeMonthY = Convert.ToInt32(item.Element("BegTimeMonthY").Value);
                        model.BegTimeDayX = Convert.ToInt32(item.Element("BegTimeDayX").Value);
                        model.BegTimeDayY = Convert.ToInt32(item.Element("BegTimeDayY").Value);
                        model.EndTimeX = Convert.ToInt32(item.Element("EndTimeX").Value);
                        model.EndTimeY = Convert.ToInt32(item.Element("EndTimeY").Value);
                        model.EndTimeMonthX = Convert.ToInt32(item.Element("EndTimeMonthX").Value);
                        model.EndTimeMonthY = Convert.ToInt32(item.Element("EndTimeMonthY").Value);
                        model.EndTimeDayX = Convert.ToInt32(item.Element("EndTimeDayX").Value);
                        model.EndTimeDayY = Convert.ToInt32(item.Element("EndTimeDayY").Value);
                        model.CreateTimeX = Convert.ToInt32(item.Element("CreateTimeX").Value);
                        model.CreateTimeY = Convert.ToInt32(item.Element("CreateTimeY").Value);
                        model.CreateTimeYearX = Convert.ToInt32(item.Element("CreateTimeYearX").Value);
                        model.CreateTimeYearY = Convert.ToInt32(item.Element("CreateTimeYearY").Value);
                        model.CreateTimeMonthX = Convert.ToInt32(item.Element("CreateTimeMonthX").Value);
                        model.CreateTimeMonthY = Convert.ToInt32(item.Element("CreateTimeMonthY").Value);
                        model.CreateTimeDayX = Convert.ToInt32(item.Element("CreateTimeDayX").Value);
                        model.CreateTimeDayY = Convert.ToInt32(item.Element("CreateTimeDayY").Value);
                        model.ColorR = Convert.ToInt32(item.Element("ColorR").Value);
                        model.ColorG = Convert.ToInt32(item.Element("ColorG").Value);
                        model.ColorB = Convert.ToInt32(item.Element("ColorB").Value);
                    }
                }
                DAL d = new DAL();
                // Reads all columns of the Notification rows whose StuId equals the requested id.
                System.Data.DataSet ds = d.GetFieldByWhereDs("*", "Notification", "StuId", StuId);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    var table = ds.Tables[0];
                    // With more than one matching row, the values from the last row remain in the
                    // model.
                    foreach (System.Data.DataRow dr in table.Rows)
                    {
                        model.StuId = dr["StuId"].ToString();
                        model.Term = dr["Term"].ToString();
                        model.Level = dr["Level"].ToString();
                        model.Level1 = dr["Level1"].ToString();
                        model.Level2 = dr["Level2"].ToString();
                        model.Name = dr["Name"].ToString();
                        model.BegTime = dr["BegTime"].ToString();
                        model.EndTime = dr["EndTime"].ToString();
                        model.CreateTime = dr["CreateTime"].ToString();
                    }
                }
                else
                {
                    // With no row, model.StuId stays null and the check after the try sends the
                    // user to the error page.
                    CCLog.Error("未找到此信息");
                }
            }
            catch (Exception ex)
            {
                // Any failure here (missing XML, bad number, database error) is only logged.
                // Whether StuId got filled then decides if rendering happens.
                CCLog.Error(ex.Message);
            }
        }

        // Only the render branch reaches this point, because the download branch returns earlier.
        if (string.IsNullOrWhiteSpace(model.StuId))
        {
            Response.Redirect("/Phone/My/Notification_Err.aspx?info=没找到注册号");
        }

        // A notice type other than "1" or "2" draws nothing, and the page simply completes.
        if (TzsType == "1")
        {
            SaveJpg1(model, TzsType);
        }
        else if (TzsType == "2")
        {
            SaveJpg2(model, TzsType);
        }
    }

    /// <summary>
    /// Draws the type-2 layout onto its template: the id after a literal label, the name, Level1
    /// and Level2, the four-digit start year, the start month and day, and the end month and day.
    /// The result is saved under images/tzs. Nothing is drawn until CreateTime has been reached.
    /// </summary>
    private void SaveJpg2(Notification model, string strTzsType)
    {
        string jpgPath = Server.MapPath("~/images/OK示例学院乙录取通知书.jpg");
        System.Drawing.Image picture = System.Drawing.Image.FromFile(jpgPath);
        Graphics g = Graphics.FromImage(picture);
        // CreateTime must parse as a date. Convert.ToDateTime throws otherwise, and this method
        // does not catch it.
        DateTime ct = Convert.ToDateTime(model.CreateTime);
        DateTime now = DateTime.Now;
        // A CreateTime still in the future takes the else branch, so the notice cannot be produced
        // before that moment.
        if (now >= ct)
        {
            // Color.FromArgb throws if any component from the XML lies outside 0–255.
            SolidBrush brush = new SolidBrush(Color.FromArgb(model.ColorR, model.ColorG, model.ColorB));
            Font fontDetail = new Font("微软雅黑", 13);
            //写编号
            g.DrawString("ID：" + model.StuId, fontDetail, brush, model.StuIdX, model.StuIdY);
            //写姓名
            g.DrawString(model.Name, fontDetail, brush, model.NameX, model.NameY);

            g.DrawString(model.Level1, fontDetail, brush, model.LevelX1, model.LevelY1);
            g.DrawString(model.Level2, fontDetail, brush, model.LevelX2, model.LevelY2);

            //报到时间
            DateTime bt = Convert.ToDateTime(model.BegTime);
            g.DrawString(bt.Year.ToString(), fontDetail, brush, model.BegTimeYearX, model.BegTimeYearY);
            // PadLeft keeps month and day at two characters, for example month 3 becomes "03".
            g.DrawString(bt.Month.ToString().PadLeft(2, '0'), fontDetail, brush, model.BegTimeMonthX, model.BegTimeMonthY);
            g.DrawString(bt.Day.ToString().PadLeft(2, '0'), fontDetail, brush, model.BegTimeDayX, model.BegTimeDayY);

            //报到截止时间
            DateTime et = Convert.ToDateTime(model.EndTime);
            g.DrawString(et.Month.ToString().PadLeft(2, '0'), fontDetail, brush, model.EndTimeMonthX, model.EndTimeMonthY);
            g.DrawString(et.Day.ToString().PadLeft(2, '0'), fontDetail, brush, model.EndTimeDayX, model.EndTimeDayY);



            // The name follows the pattern the download branch parses back. Type "2" with StuId
            // "12345" gives "2-12345.jpg".
            string jpgName = string.Format("{0}-{1}.jpg", strTzsType, model.StuId);
            // The images/tzs folder must already exist for the save to succeed.
            picture.Save(Server.MapPath("~") + string.Format("/images/tzs/{0}", jpgName), ImageFormat.Jpeg);
            fontDetail.Dispose();
            g.Dispose();
            picture.Dispose();

        }
        else
        {
            // Resources are released before Redirect because Redirect ends the request, and the
            // code after it would not run.
            g.Dispose();
            picture.Dispose();
            Response.Redirect("/Phone/My/Notification_Err.aspx?info=");
        }
    }

    /// <summary>
    /// Draws the type-1 layout. It differs from SaveJpg2 in four ways: the id has no label, only
    /// Level2 is written, the start year is shortened to two digits, and the creation date is added
    /// as year, month and day. It uses the same CreateTime gate and the same save naming.
    /// </summary>
    private void SaveJpg1(Notification model, string strTzsType)
    {
        string jpgPath = Server.MapPath("~/images/OK示例学院甲录取通知书.jpg");
        System.Drawing.Image picture = System.Drawing.Image.FromFile(jpgPath);
        Graphics g = Graphics.FromImage(picture);
        DateTime ct = Convert.ToDateTime(model.CreateTime);
        DateTime now = DateTime.Now;
        if (now >= ct)
        {
            SolidBrush brush = new SolidBrush(Color.FromArgb(model.ColorR, model.ColorG, model.ColorB));
            Font fontDetail = new Font("微软雅黑", 13);
            //写编号
            g.DrawString(model.StuId, fontDetail, brush, model.StuIdX, model.StuIdY);
            //写姓名
            g.DrawString(model.Name, fontDetail, brush, model.NameX, model.NameY);

            g.DrawString(model.Level2, fontDetail, brush, model.LevelX2, model.LevelY2);

            //报到时间
            DateTime bt = Convert.ToDateTime(model.BegTime);
            // Keeps the last two characters of the year string, so a four-digit year prints as its
            // final two digits.
            g.DrawString(bt.Year.ToString().Substring(bt.Year.ToString().Length - 2), fontDetail, brush, model.BegTimeYearX, model.BegTimeYearY);
            g.DrawString(bt.Month.ToString().PadLeft(2, '0'), fontDetail, brush, model.BegTimeMonthX, model.BegTimeMonthY);
            g.DrawString(bt.Day.ToString().PadLeft(2, '0'), fontDetail, brush, model.BegTimeDayX, model.BegTimeDayY);

            //报到截止时间
            DateTime et = Convert.ToDateTime(model.EndTime);
            g.DrawString(et.Month.ToString().PadLeft(2, '0'), fontDetail, brush, model.EndTimeMonthX, model.EndTimeMonthY);
            g.DrawString(et.Day.ToString().PadLeft(2, '0'), fontDetail, brush, model.EndTimeDayX, model.EndTimeDayY);

            //创建时间
            g.DrawString(ct.Year.ToString(), fontDetail, brush, model.CreateTimeYearX, model.CreateTimeYearY);
            g.DrawString(ct.Month.ToString().PadLeft(2, '0'), fontDetail, brush, model.CreateTimeMonthX, model.CreateTimeMonthY);
            g.DrawString(ct.Day.ToString().PadLeft(2, '0'), fontDetail, brush, model.CreateTimeDayX, model.CreateTimeDayY);



            string jpgName = string.Format("{0}-{1}.jpg", strTzsType, model.StuId);
            picture.Save(Server.MapPath("~") + string.Format("/images/tzs/{0}", jpgName), ImageFormat.Jpeg);
            fontDetail.Dispose();
            g.Dispose();
            picture.Dispose();

        }
        else
        {
            g.Dispose();
            picture.Dispose();
            Response.Redirect("/Phone/My/Notification_Err.aspx?info=");
        }
    }

    /// <summary>
    /// Sends the file at fileName as an attachment named downName. The file must exist, since
    /// FileInfo.Length throws when it does not.
    /// </summary>
    private void FileDownload(string fileName, string downName)
    {
        //获取文件信息
        System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
        Response.Clear();
        Response.ClearHeaders();
        // With buffering off, the file is written to the client as it is read instead of being
        // held in memory first.
        Response.Buffer = false;
        Response.ContentType = "application/octet-stream";
        //客户端保存的文件名  
        Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(downName, System.Text.Encoding.UTF8));
        //获取文件长度
        Response.AppendHeader("Content-Length", fileInfo.Length.ToString());
        //输出文件内容
        Response.WriteFile(fileInfo.FullName);
        Response.Flush();
        // Ends the request after the flush, so no page markup follows the file bytes.
        Response.End();
    }

}

#region 类

/// <summary>
/// Carries one student's notice text, as strings from the Notification table, together with the
/// drawing positions and colour read from the matching XML entry. Each text field pairs with X/Y
/// pixel offsets on the template image.
/// </summary>
public class Notification
{
    /// <summary>
    /// 主健
    /// </summary>
    public string ID { get; set; }
    /// <summary>
    /// 身份证号(唯一性)
    /// </summary>
    public string StuId { get; set; }
    /// <summary>
    /// 身份证X轴距离
    /// </summary>
    public int StuIdX { get; set; }

    /// <summary>
    /// Every X/Y pair is the top-left point, in image pixels, where Graphics.DrawString places that
    /// text.
    /// </summary>
    public int StuIdY { get; set; }
    /// <summary>
    /// 批次
    /// </summary>
    public string Term { get; set; }
    public int TermX { get; set; }

    public int TermY { get; set; }
    /// <summary>
    /// 层次(本科、专科、高职)
    /// </summary>
    public string Level { get; set; }
    public int LevelX { get; set; }

    public int LevelY { get; set; }

    /// <summary>
    /// Drawn only by the type-2 layout.
    /// </summary>
    public string Level1 { get; set; }
    public int LevelX1 { get; set; }

    public int LevelY1 { get; set; }

    /// <summary>
    /// Drawn by both layouts.
    /// </summary>
    public string Level2 { get; set; }
    public int LevelX2 { get; set; }

    public int LevelY2 { get; set; }
    /// <summary>
    /// 姓名
    /// </summary>
    public string Name { get; set; }
    public int NameX { get; set; }

    public int NameY { get; set; }

    /// <summary>
    /// Parsed with Convert.ToDateTime; its year, month and day are drawn at separate positions.
    /// </summary>
    public string BegTime { get; set; }
    public int BegTimeX { get; set; }

    public int BegTimeY { get; set; }

    public int BegTimeYearX { get; set; }
    public int BegTimeYearY { get; set; }
    public int BegTimeMonthX { get; set; }
    public int BegTimeMonthY { get; set; }


    public int BegTimeDayX { get; set; }
    public int BegTimeDayY { get; set; }


    /// <summary>
    /// Only the month and day of this date are drawn.
    /// </summary>
    public string EndTime { get; set; }
    public int EndTimeX { get; set; }

    public int EndTimeY { get; set; }

    public int EndTimeMonthX { get; set; }

    public int EndTimeMonthY { get; set; }


    public int EndTimeDayX { get; set; }
    public int EndTimeDayY { get; set; }


    /// <summary>
    /// Gates rendering: no image is produced before this time, and only the type-1 layout prints
    /// it.
    /// </summary>
    public string CreateTime { get; set; }
    public int CreateTimeX { get; set; }

    public int CreateTimeY { get; set; }


    public int CreateTimeYearX { get; set; }

    public int CreateTimeYearY { get; set; }


    public int CreateTimeMonthX { get; set; }

    public int CreateTimeMonthY { get; set; }

    public int CreateTimeDayX { get; set; }
    public int CreateTimeDayY { get; set; }
    /// <summary>
    /// Red, green and blue components (0–255) of the single brush used for all text.
    /// </summary>
    public int ColorR { get; set; }
    public int ColorG { get; set; }
    public int ColorB { get; set; }
}
#endregion
