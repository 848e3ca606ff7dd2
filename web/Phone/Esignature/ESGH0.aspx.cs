/*
 * Builds a filled-in form image for one registration, and serves the generated images for
 * download. A request carrying t streams an existing file from Upload/Img and stops there.
 * Otherwise Page_Load requires esType, p and sId. It reads drawing positions and a colour for the
 * matching esType entry of ES.xml into one ESGH0, then fills that same object's text from the
 * first row the database returns for sId. Only esType "3" reaches SaveJpg2, which draws the text
 * onto the gh0.png template and saves the result as type-sId-p.jpg in Upload/Img, the same folder
 * FileDownload reads from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml.Linq;
using System.IO;
using System.Data;

public partial class Phone_Esignature_ESGH0 : System.Web.UI.Page
{

    /// <summary>
    /// Registration number taken from the sId query value; it stays empty until Page_Load reaches
    /// that step.
    /// </summary>
    protected string StuId = String.Empty;
    protected string EsType = String.Empty;
    protected string PNum = String.Empty;
    /// <summary>
    /// Each redirect below calls Response.Redirect without an endResponse flag, which ends the
    /// response, so later steps run only when every check passes.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Starts with all coordinates and colour parts at zero. If no ES.xml entry matches,
        // drawing happens at the top-left in black.
        ESGH0 model = new ESGH0();
        String file = Request.QueryString["t"];
        //下载
        if (!string.IsNullOrEmpty(file))
        {
            // Path.GetFileName keeps only the last segment of t, so "a/b/3-X-1.jpg" is looked up
            // as Upload/Img/3-X-1.jpg. The raw t is still used as the download name.
            string urlp = Server.MapPath("~") + String.Format("/Upload/Img/{0}", Path.GetFileName(file));
            FileDownload(urlp, file);
            return;
        }
        EsType = Request.QueryString["esType"];
        if (string.IsNullOrEmpty(EsType))
        {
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
        try
        {
            // Parsing and database errors anywhere in this block are caught below and only logged.
            // model.StuId then stays empty, which triggers the redirect after the block.
            string xmlUrl = Server.MapPath("~/XmlSet/ES.xml");
            XElement xele = XElement.Load(xmlUrl);
            IEnumerable<XElement> xList = from ele in xele.Elements() select ele;
            // The loop does not stop at the first match, so if several entries share the ID, the
            // last one's values win. A matching entry that lacks any of these elements makes
            // Element return null and throws. A non-numeric value makes Convert.ToInt32 throw.
            foreach (XElement eles in xList)
            {
                if (eles.Element("ID").Value == EsType)
                {
                    model.ProjectF = Convert.ToInt32(eles.Element("ProjectF").Value);
                    model.ProjectX = Convert.ToInt32(eles.Element("ProjectX").Value);
                    model.ProjectY = Convert.ToInt32(eles.Element("ProjectY").Value);
                    model.ProjectNrX = Convert.ToInt32(eles.Element("ProjectNrX").Value);
                    model.ProjectNrY = Convert.ToInt32(eles.Element("ProjectNrY").Value);
                    model.NameX = Convert.ToInt32(eles.Element("NameX").Value);
                    model.NameY = Convert.ToInt32(eles.Element("NameY").Value);
                    model.SexX = Convert.ToInt32(eles.Element("SexX").Value);
                    model.SexY = Convert.ToInt32(eles.Element("SexY").Value);
                    model.BirthX = Convert.ToInt32(eles.Element("BirthX").Value);
                    model.BirthY = Convert.ToInt32(eles.Element("BirthY").Value);
                    model.IdCardX = Convert.ToInt32(eles.Element("IdCardX").Value);
                    model.IdCardY = Convert.ToInt32(eles.Element("IdCardY").Value);
                    model.StuTelX = Convert.ToInt32(eles.Element("StuTelX").Value);
                    model.StuTelY = Convert.ToInt32(eles.Element("StuTelY").Value);
                    model.CustodianX = Convert.ToInt32(eles.Element("CustodianX").Value);
                    model.CustodianY = Convert.ToInt32(eles.Element("CustodianY").Value);
                    model.CustodianTelX = Convert.ToInt32(eles.Element("CustodianTelX").Value);
                    model.CustodianTelY = Convert.ToInt32(eles.Element("CustodianTelY").Value);
                    model.RelationX = Convert.ToInt32(eles.Element("RelationX").Value);
                    model.RelationY = Convert.ToInt32(eles.Element("RelationY").Value);
                    model.ParentTelX = Convert.ToInt32(eles.Element("ParentTelX").Value);
                    model.ParentTelY = Convert.ToInt32(eles.Element("ParentTelY").Value);
                    model.AddressX = Convert.ToInt32(eles.Element("AddressX").Value);
                    model.AddressY = Convert.ToInt32(eles.Element("AddressY").Value);
                    model.DxCountFeeX = Convert.ToInt32(eles.Element("DxCountFeeX").Value);
                    model.DxCountFeeY = Convert.ToInt32(eles.Element("DxCountFeeY").Value);
                    model.XxCountFeeX = Convert.ToInt32(eles.Element("XxCountFeeX").Value);
                    model.XxCountFeeY = Convert.ToInt32(eles.Element("XxCountFeeY").Value);
                    model.CreateTimeYearX = Convert.ToInt32(eles.Element("CreateTimeYearX").Value);
                    model.CreateTimeYearY = Convert.ToInt32(eles.Element("CreateTimeYearY").Value);
                    model.CreateTimeMonthX = Convert.ToInt32(eles.Element("CreateTimeMonthX").Value);
                    model.CreateTimeMonthY = Convert.ToInt32(eles.Element("CreateTimeMonthY").Value);
                    model.CreateTimeDayX = Convert.ToInt32(eles.Element("CreateTimeDayX").Value);
                    model.CreateTimeDayY = Convert.ToInt32(eles.Element("CreateTimeDayY").Value);
                    model.ColorR = Convert.ToInt32(eles.Element("ColorR").Value);
                    model.ColorG = Convert.ToInt32(eles.Element("ColorG").Value);
                    model.ColorB = Convert.ToInt32(eles.Element("ColorB").Value);
                }
            }

            DAL dal = new DAL();

            {
                // Asks DAL for the listed columns from the view, with StuId as the last argument.
                // Only the first returned row is used; any further rows are ignored.
                DataSet ds = dal.GetFieldByWhereDs("项目,身份证号,姓名,性别,出生日期,学生电话,监护人姓名,与学生关系,家长电话,家庭地址,合计大写,合计小写", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", StuId);
                // A DataSet with no tables makes Tables[0] throw, which lands in the catch instead
                // of this else branch.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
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
                    model.DxCountFee = ds.Tables[0].Rows[0]["合计大写"].ToString();
                    model.XxCountFee = ds.Tables[0].Rows[0]["合计小写"].ToString();
                    // Stored as text in the current culture. SaveJpg2 parses it back with
                    // Convert.ToDateTime under the same culture, and only its year, month and day
                    // are drawn.
                    model.CreateTime = DateTime.Now.ToString();
                }
                else
                {
                    CCLog.Error("未找到此信息");
                }
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
        // StuId is set only when a row was found, so an empty value here covers both a missing row
        // and any caught exception.
        if (string.IsNullOrWhiteSpace(model.StuId))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=没找到注册号");
        }
        // Other types pass all checks and load data, but no image is produced for them.
        if (EsType == "3")
        {
            SaveJpg2(model, EsType, PNum);
        }
    }
    /// <summary>
    /// Loads the template, draws the model's values at their positions, and writes the page
    /// as a JPEG named from type, registration and page.
    /// </summary>
    private void SaveJpg2(ESGH0 model, String strEsType, String strPageNum)
    {
 
        // Image.FromFile keeps the template file open until the image is disposed at the end of
        // this method.
        String templatePath = Server.MapPath("~/images/es/gh0.png");
        System.Drawing.Image
            image = System.Drawing.Image.FromFile(templatePath);
        System.Drawing.Graphics
            g = System.Drawing.Graphics.FromImage(image);
        DateTime createTime = Convert.ToDateTime(model.CreateTime);

        // Color.FromArgb throws when any of the three configured parts lies outside 0 to 255.
        System.Drawing.SolidBrush brush2 = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(model.ColorR, model.ColorG, model.ColorB));
        System.Drawing.Font font2 = new System.Drawing.Font("微软雅黑", 9);
        g.DrawString(model.Project, font2, brush2, model.ProjectX, model.ProjectY);
        g.DrawString(model.Name, font2, brush2, model.NameX, model.NameY);
        g.DrawString(model.Sex, font2, brush2, model.SexX, model.SexY);
        g.DrawString(model.Birth, font2, brush2, model.BirthX, model.BirthY);
        g.DrawString(model.IdCard, font2, brush2, model.IdCardX, model.IdCardY);
        g.DrawString(model.StuTel, font2, brush2, model.StuTelX, model.StuTelY);
        g.DrawString(model.Custodian, font2, brush2, model.CustodianX, model.CustodianY);
        g.DrawString(model.Relation, font2, brush2, model.RelationX, model.RelationY);
        g.DrawString(model.ParentTel, font2, brush2, model.ParentTelX, model.ParentTelY);
        g.DrawString(model.Address, font2, brush2, model.AddressX, model.AddressY);
        g.DrawString(model.DxCountFee, font2, brush2, model.DxCountFeeX, model.DxCountFeeY);
        g.DrawString(model.XxCountFee, font2, brush2, model.XxCountFeeX, model.XxCountFeeY);
        g.DrawString(createTime.Year.ToString(), font2, brush2, model.CreateTimeYearX, model.CreateTimeYearY);
        // Month and day are zero-padded to two digits, so March 5 is drawn as "03" and "05". The
        // year is drawn unpadded.
        g.DrawString(createTime.Month.ToString().PadLeft(2, '0'), font2, brush2, model.CreateTimeMonthX, model.CreateTimeMonthY);
        g.DrawString(createTime.Day.ToString().PadLeft(2, '0'), font2, brush2, model.CreateTimeDayX, model.CreateTimeDayY);

        // With type "3", sId "A12" and page "1", the name is "3-A12-1.jpg". A later request with
        // t=3-A12-1.jpg downloads that file.
        String file = String.Format("{0}-{1}-{2}.jpg", strEsType, model.StuId, strPageNum);
        // TrimEnd drops a trailing separator so the value can be compared with GetDirectoryName's
        // output, which has none.
        String imgDir = Path.GetFullPath(Server.MapPath("~") + "/Upload/Img").TrimEnd(Path.DirectorySeparatorChar);
        String target = Path.GetFullPath(Server.MapPath("~") + String.Format("/Upload/Img/{0}", file));
        // GetFullPath resolves "..", so a sId or page value containing separators, such as "../x",
        // resolves to another folder. In that case nothing is saved and an error is logged. The
        // comparison ignores case.
        if (string.Equals(Path.GetDirectoryName(target), imgDir, StringComparison.OrdinalIgnoreCase))
        {
            // The image is written as JPEG even though the template is a PNG.
            image.Save(target, System.Drawing.Imaging.ImageFormat.Jpeg);
        }
        else
        {
            CCLog.Error("图片文件名无效");
        }
        // Releasing the image also frees the template file held open by FromFile.
        font2.Dispose();
        brush2.Dispose();
        g.Dispose();
        image.Dispose();
    }
    /// <summary>
    /// fileName is the full path on disk. downName is only the name offered to the browser.
    /// </summary>
    private void FileDownload(string fileName, string downName)
    {
        FileInfo fi = new System.IO.FileInfo(fileName);
        // Response.End stops the request here, so a missing file gets an empty 404 and none of the
        // lines below run.
        if (!fi.Exists) { Response.StatusCode = 404; Response.End(); }
        Response.Clear();
        Response.ClearHeaders();
        // With buffering off, WriteFile sends the file to the client as it is read, instead of
        // collecting it in memory first.
        Response.Buffer = false;
        Response.ContentType = "application/octet-stream";
        // URL-encoding in UTF-8 lets non-ASCII names pass through the header. Spaces become "+".
        Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(downName, System.Text.Encoding.UTF8));
        Response.AppendHeader("Content-Length", fi.Length.ToString());
        Response.WriteFile(fi.FullName);
        Response.Flush();
        Response.End();
    }
}

/// <summary>
/// Pairs each text value with the X/Y pixel position where SaveJpg2 draws it. Positions and colour
/// come from one ES.xml entry; text comes from one database row.
/// </summary>
public class ESGH0
{
    public string ID { get; set; }
    public string StuId { get; set; }
    public string Project { get; set; }
    public int ProjectF { get; set; }
    public int ProjectX { get; set; }
    public int ProjectY { get; set; }
    public int ProjectNrX { get; set; }
    public int ProjectNrY { get; set; }
    public string Name { get; set; }
    public int NameX { get; set; }
    public int NameY { get; set; }
    public string IdCard { get; set; }
    public int IdCardX { get; set; }
    public int IdCardY { get; set; }
    public string Sex { get; set; }
    public int SexX { get; set; }
    public int SexY { get; set; }
    public string Birth { get; set; }
    public int BirthX { get; set; }
    public int BirthY { get; set; }
    public string StuTel { get; set; }
    public int StuTelX { get; set; }
    public int StuTelY { get; set; }
    public string Custodian { get; set; }
    public int CustodianX { get; set; }
    public int CustodianY { get; set; }
    public int CustodianTelX { get; set; }
    public int CustodianTelY { get; set; }
    public string Relation { get; set; }
    public int RelationX { get; set; }
    public int RelationY { get; set; }
    public string ParentTel { get; set; }
    public int ParentTelX { get; set; }
    public int ParentTelY { get; set; }
    public string Address { get; set; }
    public int AddressX { get; set; }
    public int AddressY { get; set; }
    /// <summary>
    /// Holds the time the record was loaded, as culture-formatted text that is later split into its
    /// date parts.
    /// </summary>
    public string CreateTime { get; set; }
    public int CreateTimeYearX { get; set; }
    public int CreateTimeYearY { get; set; }
    public int CreateTimeMonthX { get; set; }
    public int CreateTimeMonthY { get; set; }
    public int CreateTimeDayX { get; set; }
    public int CreateTimeDayY { get; set; }
    public string DxCountFee { get; set; }
    public int DxCountFeeX { get; set; }
    public int DxCountFeeY { get; set; }
    public string XxCountFee { get; set; }
    public int XxCountFeeX { get; set; }
    public int XxCountFeeY { get; set; }

    public string HotelFee { get; set; }
    public int HotelFeeX { get; set; }
    public int HotelFeeY { get; set; }
    public string FoodFee { get; set; }
    public int FoodFeeX { get; set; }
    public int FoodFeeY { get; set; }
    public string DaiSouFee { get; set; }
    public int DaiSouFeeX { get; set; }
    public int DaiSouFeeY { get; set; }

    /// <summary>
    /// Red, green and blue parts of the text colour, each of which FromArgb requires to be between
    /// 0 and 255.
    /// </summary>
    public int ColorR { get; set; }
    public int ColorG { get; set; }
    public int ColorB { get; set; }
}
