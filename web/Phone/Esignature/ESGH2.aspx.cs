/*
 * Serves two kinds of request: given a "t" query value it sends an existing image from Upload/Img
 * as a download, and otherwise it builds a filled-in form image. On the second path, Page_Load
 * checks the esType, p and sId query values. It then reads text positions and a colour from the
 * ES.xml entry whose ID matches esType, and loads one student row by sId into an ESGH2 model. When
 * esType is "3", SaveJpg2 draws the model's values onto a template PNG at those positions. It
 * saves the result under Upload/Img with a name built from esType, the student id and p, which a
 * later "t" request can fetch.
 */
using PubUnit;
using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Xml.Linq;

public partial class Phone_Esignature_ESGH2 : System.Web.UI.Page
{
    /// <summary>
    /// Copied from the query string in Page_Load; they stay empty on the download path, which
    /// returns before reading them.
    /// </summary>
    protected string StuId = string.Empty;
    protected string EsType = string.Empty;
    protected string PNum = string.Empty;

    /// <summary>
    /// Either hands off to FileDownload, or validates parameters, fills an ESGH2 model from ES.xml
    /// and the database, and calls SaveJpg2 for esType "3".
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        ESGH2 model = new ESGH2();
        // A non-empty t switches the request to download mode before any other parameter is
        // checked.
        string sFileName = Request.QueryString["t"];
        if (!string.IsNullOrEmpty(sFileName))
        {
            //下载图片
            sFileName = Path.GetFileName(sFileName);
            // sFileName has already been cut by Path.GetFileName to its last component, so
            // "a/b/3-S1-1.jpg" becomes "3-S1-1.jpg" and the lookup stays directly inside
            // Upload/Img.
            string fileName = Server.MapPath("~") + string.Format("/Upload/Img/{0}", sFileName);
            FileDownload(fileName, sFileName);
            // Returning here skips the esType, p and sId checks, which a download request does not
            // carry.
            return;
        }

        EsType = Request.QueryString["esType"];
        if (string.IsNullOrEmpty(EsType))
        {
            // Response.Redirect(url) ends the response by throwing ThreadAbortException, so at
            // most one error redirect happens and later checks do not run.
            Response.Redirect("/Phone/Esignature/Err.aspx?info=分类参数为空");
        }
        PNum = Request.QueryString["p"];
        if (string.IsNullOrEmpty(PNum))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=分页参数为空");
        }
        StuId = Request.QueryString["sId"];
        if (string.IsNullOrEmpty(StuId))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=注册参数为空");
        }

        // Any failure inside this block is logged and execution continues to the StuId check
        // below. That includes a missing ES.xml, a missing child element, a non-numeric coordinate
        // or an unparsable fee.
        try
        {
            string xmlPath = Server.MapPath("~/XmlSet/ES.xml");
            XElement element = XElement.Load(xmlPath);
            var ieles = from ele in element.Elements()
                        select ele;
            // Every entry is scanned. If several share the same ID, the last one wins; if none
            // matches, every coordinate and colour component stays 0.
            foreach (XElement item in ieles)
            {
                // Each child must have an ID element, otherwise Element returns null and .Value
                // throws into the catch block.
                if (item.Element("ID").Value == EsType)
                {
                    model.ProjectF = Convert.ToInt32(item.Element("ProjectF").Value);
                    model.ProjectX = Convert.ToInt32(item.Element("ProjectX").Value);
                    model.ProjectY = Convert.ToInt32(item.Element("ProjectY").Value);

                    model.ProjectNrX = Convert.ToInt32(item.Element("ProjectNrX").Value);
                    model.ProjectNrY = Convert.ToInt32(item.Element("ProjectNrY").Value);
                    model.NameX = Convert.ToInt32(item.Element("NameX").Value);
                    model.NameY = Convert.ToInt32(item.Element("NameY").Value);
                    model.SexX = Convert.ToInt32(item.Element("SexX").Value);
                    model.SexY = Convert.ToInt32(item.Element("SexY").Value);
                    model.BirthX = Convert.ToInt32(item.Element("BirthX").Value);
                    model.BirthY = Convert.ToInt32(item.Element("BirthY").Value);
                    model.IdCardX = Convert.ToInt32(item.Element("IdCardX").Value);
                    model.IdCardY = Convert.ToInt32(item.Element("IdCardY").Value);
                    model.StuTelX = Convert.ToInt32(item.Element("StuTelX").Value);
                    model.StuTelY = Convert.ToInt32(item.Element("StuTelY").Value);
                    model.CustodianX = Convert.ToInt32(item.Element("CustodianX").Value);
                    model.CustodianY = Convert.ToInt32(item.Element("CustodianY").Value);
                    model.CustodianTelX = Convert.ToInt32(item.Element("CustodianTelX").Value);
                    model.CustodianTelY = Convert.ToInt32(item.Element("CustodianTelY").Value);
                    model.RelationX = Convert.ToInt32(item.Element("RelationX").Value);
                    model.RelationY = Convert.ToInt32(item.Element("RelationY").Value);
                    model.ParentTelX = Convert.ToInt32(item.Element("ParentTelX").Value);
                    model.ParentTelY = Convert.ToInt32(item.Element("ParentTelY").Value);
                    model.AddressX = Convert.ToInt32(item.Element("AddressX").Value);
                    model.AddressY = Convert.ToInt32(item.Element("AddressY").Value);

                    model.DxCountFeeX = Convert.ToInt32(item.Element("DxCountFeeX").Value);
                    model.DxCountFeeY = Convert.ToInt32(item.Element("DxCountFeeY").Value);
                    model.XxCountFeeX = Convert.ToInt32(item.Element("XxCountFeeX").Value);
                    model.XxCountFeeY = Convert.ToInt32(item.Element("XxCountFeeY").Value);
                    model.ZsTeacherX = Convert.ToInt32(item.Element("ZsTeacherX").Value);
                    model.ZsTeacherY = Convert.ToInt32(item.Element("ZsTeacherY").Value);
                    model.ClassHourFeeX = Convert.ToInt32(item.Element("ClassHourFeeX").Value);
                    model.ClassHourFeeY = Convert.ToInt32(item.Element("ClassHourFeeY").Value);
                    model.DataFeeX = Convert.ToInt32(item.Element("DataFeeX").Value);
                    model.DataFeeY = Convert.ToInt32(item.Element("DataFeeY").Value);
                    model.OtherFeeX = Convert.ToInt32(item.Element("OtherFeeX").Value);
                    model.OtherFeeY = Convert.ToInt32(item.Element("OtherFeeY").Value);

                    model.CreateTimeYearX = Convert.ToInt32(item.Element("CreateTimeYearX").Value);
                    model.CreateTimeYearY = Convert.ToInt32(item.Element("CreateTimeYearY").Value);
                    model.CreateTimeMonthX = Convert.ToInt32(item.Element("CreateTimeMonthX").Value);
                    model.CreateTimeMonthY = Convert.ToInt32(item.Element("CreateTimeMonthY").Value);
                    model.CreateTimeDayX = Convert.ToInt32(item.Element("CreateTimeDayX").Value);
                    model.CreateTimeDayY = Convert.ToInt32(item.Element("CreateTimeDayY").Value);
                    // These components must lie in 0–255, or Color.FromArgb in SaveJpg2 throws
                    // ArgumentException.
                    model.ColorR = Convert.ToInt32(item.Element("ColorR").Value);
                    model.ColorG = Convert.ToInt32(item.Element("ColorG").Value);
                    model.ColorB = Convert.ToInt32(item.Element("ColorB").Value);
                }
            }
            #region 查询学生信息
            {
                DAL dal = new DAL();
                // Column names are passed as one comma-separated string; only the first row of the
                // first table is used below.
                DataSet ds = dal.GetFieldByWhereDs("项目,身份证号,姓名,性别,出生日期,学生电话,监护人姓名,与学生关系,家长电话,家庭地址,合计大写,合计小写,招生老师,课时费,培训资料费,其他费用", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", StuId);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // StuId is set only when a row is found, and it serves as the "found" flag
                    // tested after the try block.
                    model.StuId = StuId;
                    model.Project = ds.Tables[0].Rows[0]["项目"].ToString();
                    model.Name = ds.Tables[0].Rows[0]["姓名"].ToString();
                    model.IdCard = ds.Tables[0].Rows[0]["身份证号"].ToString();
                    model.Sex = ds.Tables[0].Rows[0]["性别"].ToString();
                    model.Birth = ds.Tables[0].Rows[0]["出生日期"].ToString();
                    model.StuTel = ds.Tables[0].Rows[0]["学生电话"].ToString();
                    model.Custodian = ds.Tables[0].Rows[0]["监护人姓名"].ToString();
                    model.Relation = ds.Tables[0].Rows[0]["与学生关系"].ToString();
                    model.ParentTel = ds.Tables[0].Rows[0]["家长电话"].ToString();
                    model.Address = ds.Tables[0].Rows[0]["家庭地址"].ToString();

                    // Stored as text in the current culture and parsed back by Convert.ToDateTime
                    // in SaveJpg2 under the same culture.
                    model.CreateTime = DateTime.Now.ToString();
                    model.DxCountFee = ds.Tables[0].Rows[0]["合计大写"].ToString();
                    string xxCountFee = ds.Tables[0].Rows[0]["合计小写"].ToString();
                    // Blank becomes "0.00". Otherwise Decimal.Round rounds half to even at two
                    // places: "12.345" gives "12.34", "12.355" gives "12.36" and "7" gives "7.00".
                    // decimal.Parse throws on non-numeric text, which lands in the catch block.
                    model.XxCountFee = string.IsNullOrWhiteSpace(xxCountFee) ? "0.00" : Decimal.Round(decimal.Parse(xxCountFee), 2).ToString("0.00");
                    model.ZsTeacher = ds.Tables[0].Rows[0]["招生老师"].ToString();
                    string classHourFee = ds.Tables[0].Rows[0]["课时费"].ToString();
                    model.ClassHourFee = string.IsNullOrWhiteSpace(classHourFee) ? "0.00" : Decimal.Round(decimal.Parse(classHourFee), 2).ToString("0.00");

                    string dataFee = ds.Tables[0].Rows[0]["培训资料费"].ToString();
                    model.DataFee = string.IsNullOrWhiteSpace(dataFee) ? "0.00" : Decimal.Round(decimal.Parse(dataFee), 2).ToString("0.00");

                    string otherFee = ds.Tables[0].Rows[0]["其他费用"].ToString();
                    model.OtherFee = string.IsNullOrWhiteSpace(otherFee) ? "0.00" : Decimal.Round(decimal.Parse(otherFee), 2).ToString("0.00");
                }
                else
                {
                    CCLog.Error("未找到此信息");
                }
            }
            #endregion
        }
        catch (Exception er)
        {
            CCLog.Error(er.Message);
        }
        // Reached both when no row was found and when an exception struck before StuId was
        // assigned.
        if (string.IsNullOrWhiteSpace(model.StuId))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=没找到注册号");
        }
        //定制化输出图片
        if (EsType == "3")
        {
            // Only esType "3" produces an image; other types finish after loading the data.
            SaveJpg2(model, EsType, PNum);
        }
    }
    #region 方法
    /// <summary>
    /// Opens the template, draws each model value with its configured position and colour, and
    /// saves a JPEG that FileDownload can later serve by name.
    /// </summary>
    private void SaveJpg2(ESGH2 model, string strEsType, string strPNum)
    {
        // For esType "3", student "S1" and page "2", this yields "3-S1-2.jpg"; a second call with
        // the same inputs overwrites that file.
        string fileName = string.Format("{0}-{1}-{2}.jpg", strEsType, model.StuId, strPNum);
        // sId and p come straight from the query string, so a value containing characters such as
        // '/', '\\' or ':' is rejected here and nothing is saved.
        if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            CCLog.Error("文件名无效");
            return;
        }
        string imgStr = Server.MapPath("~/images/es/gh2.png");
        // Image.FromFile keeps the template file open until img.Dispose at the end of the method.
        System.Drawing.Image img = System.Drawing.Image.FromFile(imgStr);
        Graphics g = Graphics.FromImage(img);
        Brush brush = new SolidBrush(Color.FromArgb(model.ColorR, model.ColorG, model.ColorB));
        // The size 9 is in points, Font's default unit.
        Font font = new Font("微软雅黑", 9);
        DateTime ct = Convert.ToDateTime(model.CreateTime);
        // Each string is drawn with its top-left corner at the configured X and Y of the template
        // image.
        g.DrawString(model.Project, font, brush, model.ProjectX, model.ProjectY);
        g.DrawString(model.Name, font, brush, model.NameX, model.NameY);
        g.DrawString(model.Sex, font, brush, model.SexX, model.SexY);
        g.DrawString(model.Birth, font, brush, model.BirthX, model.BirthY);
        g.DrawString(model.IdCard, font, brush, model.IdCardX, model.IdCardY);
        g.DrawString(model.StuTel, font, brush, model.StuTelX, model.StuTelY);
        g.DrawString(model.Custodian, font, brush, model.CustodianX, model.CustodianY);
        g.DrawString(model.Relation, font, brush, model.RelationX, model.RelationY);
        g.DrawString(model.ParentTel, font, brush, model.ParentTelX, model.ParentTelY);
        g.DrawString(model.Address, font, brush, model.AddressX, model.AddressY);
        g.DrawString(model.DxCountFee, font, brush, model.DxCountFeeX, model.DxCountFeeY);
        g.DrawString(model.XxCountFee, font, brush, model.XxCountFeeX, model.XxCountFeeY);
        g.DrawString(model.ZsTeacher, font, brush, model.ZsTeacherX, model.ZsTeacherY);
        g.DrawString(model.ClassHourFee, font, brush, model.ClassHourFeeX, model.ClassHourFeeY);
        g.DrawString(model.DataFee, font, brush, model.DataFeeX, model.DataFeeY);
        g.DrawString(model.OtherFee, font, brush, model.OtherFeeX, model.OtherFeeY);
        g.DrawString(ct.Year.ToString(), font, brush, model.CreateTimeYearX, model.CreateTimeYearY);
        // PadLeft gives two-digit month and day: 3 becomes "03", while 11 is unchanged.
        g.DrawString(ct.Month.ToString().PadLeft(2, '0'), font, brush, model.CreateTimeMonthX, model.CreateTimeMonthY);
        g.DrawString(ct.Day.ToString().PadLeft(2, '0'), font, brush, model.CreateTimeDayX, model.CreateTimeDayY);

        // The output goes to a new path, so the template is never written and each call re-reads
        // it from disk.
        img.Save(Server.MapPath("~") + string.Format("/Upload/Img/{0}", fileName), System.Drawing.Imaging.ImageFormat.Jpeg);
        font.Dispose();
        brush.Dispose();
        g.Dispose();
        img.Dispose();
    }
    /// <summary>
    /// Streams one file as an attachment named downName, or answers 404 when it does not exist.
    /// </summary>
    private void FileDownload(string fileName, string downName)
    {
        FileInfo file = new FileInfo(fileName);
        // Response.End throws ThreadAbortException, so the header and body lines below never run
        // for a missing file.
        if (!file.Exists) { Response.StatusCode = 404; Response.End(); }
        Response.Clear();
        Response.ClearHeaders();
        // With buffering off, the file is written to the client as it is read instead of being
        // held in full first.
        Response.Buffer = false;
        Response.ContentType = "application/octet-stream";
        // UrlEncode lets non-ASCII names fit in the header; a space is encoded as "+".
        Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(downName, System.Text.Encoding.UTF8));
        // The length comes from FileInfo, so it matches the bytes WriteFile sends.
        Response.AppendHeader("Content-Length", file.Length.ToString());
        Response.WriteFile(file.FullName);
        Response.Flush();
        // Ending here stops page processing, so no page markup is appended after the file bytes.
        Response.End();
    }
    #endregion
}
/// <summary>
/// Data holder filled in Page_Load: text values from the student row, integer positions and an RGB
/// colour from ES.xml. SaveJpg2 pairs each text with its X/Y members.
/// </summary>
public class ESGH2
{
    public string ID
    {
        get;
        set;
    }
    /// <summary>
    /// Null until a student row is found; Page_Load treats null or blank as "not found" and
    /// redirects.
    /// </summary>
    public string StuId
    {
        get;
        set;
    }
    public string Project
    {
        get;
        set;
    }
    public int ProjectF
    {
        get;
        set;
    }
    public int ProjectX
    {
        get;
        set;
    }
    public int ProjectY
    {
        get;
        set;
    }

    public int ProjectNrX
    {
        get;
        set;
    }
    public int ProjectNrY
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }
    public int NameX
    {
        get;
        set;
    }
    public int NameY
    {
        get;
        set;
    }
    public string IdCard
    {
        get;
        set;
    }
    public int IdCardX
    {
        get;
        set;
    }
    public int IdCardY
    {
        get;
        set;
    }
    public string Sex
    {
        get;
        set;
    }
    public int SexX
    {
        get;
        set;
    }
    public int SexY
    {
        get;
        set;
    }
    public string Birth
    {
        get;
        set;
    }
    public int BirthX
    {
        get;
        set;
    }
    public int BirthY
    {
        get;
        set;
    }
    public string StuTel
    {
        get;
        set;
    }
    public int StuTelX
    {
        get;
        set;
    }
    public int StuTelY
    {
        get;
        set;
    }
    public string Custodian
    {
        get;
        set;
    }
    public int CustodianX
    {
        get;
        set;
    }
    public int CustodianY
    {
        get;
        set;
    }
    public int CustodianTelX
    {
        get;
        set;
    }
    public int CustodianTelY
    {
        get;
        set;
    }
    public string Relation
    {
        get;
        set;
    }
    public int RelationX
    {
        get;
        set;
    }
    public int RelationY
    {
        get;
        set;
    }
    public string ParentTel
    {
        get;
        set;
    }
    public int ParentTelX
    {
        get;
        set;
    }
    public int ParentTelY
    {
        get;
        set;
    }
    public string Address
    {
        get;
        set;
    }
    public int AddressX
    {
        get;
        set;
    }
    public int AddressY
    {
        get;
        set;
    }
    /// <summary>
    /// Holds DateTime.Now as text; SaveJpg2 parses it and draws year, month and day at three
    /// separate positions.
    /// </summary>
    public string CreateTime
    {
        get;
        set;
    }
    public int CreateTimeYearX
    {
        get;
        set;
    }
    public int CreateTimeYearY
    {
        get;
        set;
    }
    public int CreateTimeMonthX
    {
        get;
        set;
    }
    public int CreateTimeMonthY
    {
        get;
        set;
    }
    public int CreateTimeDayX
    {
        get;
        set;
    }
    public int CreateTimeDayY
    {
        get;
        set;
    }
    /// <summary>
    /// Copied from the row as-is, unlike the numeric fees, which are normalised to two decimals.
    /// </summary>
    public string DxCountFee
    {
        get;
        set;
    }
    public int DxCountFeeX
    {
        get;
        set;
    }
    public int DxCountFeeY
    {
        get;
        set;
    }
    /// <summary>
    /// Always in "0.00" form, with "0.00" standing in for a blank value.
    /// </summary>
    public string XxCountFee
    {
        get;
        set;
    }
    public int XxCountFeeX
    {
        get;
        set;
    }
    public int XxCountFeeY
    {
        get;
        set;
    }
    public string ZsTeacher
    {
        get;
        set;
    }
    public int ZsTeacherX
    {
        get;
        set;
    }
    public int ZsTeacherY
    {
        get;
        set;
    }
    public string ClassHourFee
    {
        get;
        set;
    }
    public int ClassHourFeeX
    {
        get;
        set;
    }
    public int ClassHourFeeY
    {
        get;
        set;
    }
    public string DataFee
    {
        get;
        set;
    }
    public int DataFeeX
    {
        get;
        set;
    }
    public int DataFeeY
    {
        get;
        set;
    }
    public string OtherFee
    {
        get;
        set;
    }
    public int OtherFeeX
    {
        get;
        set;
    }
    public int OtherFeeY
    {
        get;
        set;
    }

    /// <summary>
    /// Red, green and blue in 0–255, combined by Color.FromArgb into the brush used for all drawn
    /// text.
    /// </summary>
    public int ColorR
    {
        get;
        set;
    }
    public int ColorG
    {
        get;
        set;
    }
    public int ColorB
    {
        get;
        set;
    }
}
