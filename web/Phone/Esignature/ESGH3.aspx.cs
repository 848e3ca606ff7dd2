/*
 * Serves a mobile e-signature page that either streams an uploaded image back as a download or
 * renders a filled-in form image for one student. Page_Load checks the query string and reads the
 * pixel positions and text colour for the requested form type from an XML file into an ESGH3
 * object. It then fills that object's text values from the first database row for the student id.
 * When the form type is "3", SaveJpg2 draws the fee note, two copies of the current date and any
 * stored signature image onto a template PNG, and saves the result as a JPEG under Upload/Img.
 * IsInsideFolder checks the signature and output paths built there, and FileDownload handles the
 * "t" branch on its own.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Xml.Linq;
using System.Drawing.Imaging;
using System.Drawing;
using System.Data;
using System.IO;
using System.Web;

public partial class Phone_Esignature_ESGH3 : System.Web.UI.Page
{
    /// <summary>
    /// These are protected so the page markup can read them; they hold the raw query values of sId,
    /// esType and p.
    /// </summary>
    protected string StuId = string.Empty;
    protected string EsType = string.Empty;
    protected string PNum = string.Empty;
    protected void Page_Load(object sender, EventArgs e)
    {
        // m collects both the layout from the XML file and the values from the database; any
        // property left unset stays 0 or null.
        ESGH3 m = new ESGH3();

        // When "t" is present the request is a download, and none of the form parameters are
        // needed.
        string filename = Request.QueryString["t"];
        if (!string.IsNullOrEmpty(filename))
        {
            // Path.GetFileName keeps only the last path segment, so a value like "a/../b.png"
            // becomes "b.png" and the file is looked up directly inside Upload/Img.
            filename = Path.GetFileName(filename);
            string filePath = Server.MapPath("~") + string.Format(@"/Upload/Img/{0}", filename);
            FileDownload(filePath, filename);
            return;
        }
        EsType = Request.QueryString["esType"];    //用于记录预览、签名、确认的不同位置
        // Response.Redirect(string) ends the response, so a missing parameter stops the page here
        // and the later checks don't run.
        if (string.IsNullOrEmpty(EsType))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=分类参数为空");
        }

        PNum = Request.QueryString["p"];           //用于记录保存后预览的不同文件名
        if (string.IsNullOrEmpty(PNum))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=分页参数为空");
        }

        StuId = Request.QueryString["sId"];        //学生注册Id
        if (string.IsNullOrEmpty(StuId))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=注册参数为空");
        }

        try
        {
            //获取文本位置、颜色XML配置
            string xmlFile1 = Server.MapPath("~/XmlSet/ES.xml");
            // Any load or parse failure here jumps to the catch and skips the database lookup, so
            // m.StuId stays empty and the page redirects at the check after the catch.
            XElement root = XElement.Load(xmlFile1);
            //创建一个对象
            var query2 = from ele in root.Elements() select ele;
            // Every element whose ID equals esType is applied in turn, so with duplicates the last
            // one wins. With no match, all positions stay 0 and the colour stays 0,0,0 (black).
            foreach (var item in query2)
            {
                if (item.Element("ID").Value == EsType)
                {
                    // If an element is missing, Element returns null and .Value throws; if its
                    // text is not numeric, Convert.ToInt32 throws. Either way the catch is reached
                    // before anything is read from the database.
                    m.NameX = Convert.ToInt32(item.Element("NameX").Value);
                    m.NameY = Convert.ToInt32(item.Element("NameY").Value);

                    m.SexX = Convert.ToInt32(item.Element("SexX").Value);
                    m.SexY = Convert.ToInt32(item.Element("SexY").Value);

                    m.BirthX = Convert.ToInt32(item.Element("BirthX").Value);
                    m.BirthY = Convert.ToInt32(item.Element("BirthY").Value);

                    m.IdCardX = Convert.ToInt32(item.Element("IdCardX").Value);
                    m.IdCardY = Convert.ToInt32(item.Element("IdCardY").Value);

                    m.StuTelX = Convert.ToInt32(item.Element("StuTelX").Value);
                    m.StuTelY = Convert.ToInt32(item.Element("StuTelY").Value);

                    m.CustodianX = Convert.ToInt32(item.Element("CustodianX").Value);
                    m.CustodianY = Convert.ToInt32(item.Element("CustodianY").Value);

                    m.RelationX = Convert.ToInt32(item.Element("RelationX").Value);
                    m.RelationY = Convert.ToInt32(item.Element("RelationY").Value);

                    m.ParentTelX = Convert.ToInt32(item.Element("ParentTelX").Value);
                    m.ParentTelY = Convert.ToInt32(item.Element("ParentTelY").Value);

                    m.AddressX = Convert.ToInt32(item.Element("AddressX").Value);
                    m.AddressY = Convert.ToInt32(item.Element("AddressY").Value);

                    m.DxCountFeeX = Convert.ToInt32(item.Element("DxCountFeeX").Value);
                    m.DxCountFeeY = Convert.ToInt32(item.Element("DxCountFeeY").Value);

                    m.XxCountFeeX = Convert.ToInt32(item.Element("XxCountFeeX").Value);
                    m.XxCountFeeY = Convert.ToInt32(item.Element("XxCountFeeY").Value);

                    m.DiseaseX = Convert.ToInt32(item.Element("DiseaseX").Value);
                    m.DiseaseY = Convert.ToInt32(item.Element("DiseaseY").Value);

                    m.CreateTimeYearX = Convert.ToInt32(item.Element("CreateTimeYearX").Value);
                    m.CreateTimeYearY = Convert.ToInt32(item.Element("CreateTimeYearY").Value);

                    m.CreateTimeMonthX = Convert.ToInt32(item.Element("CreateTimeMonthX").Value);
                    m.CreateTimeMonthY = Convert.ToInt32(item.Element("CreateTimeMonthY").Value);

                    m.CreateTimeDayX = Convert.ToInt32(item.Element("CreateTimeDayX").Value);
                    m.CreateTimeDayY = Convert.ToInt32(item.Element("CreateTimeDayY").Value);

                    m.CreateTimesYearX = Convert.ToInt32(item.Element("CreateTimesYearX").Value);
                    m.CreateTimesYearY = Convert.ToInt32(item.Element("CreateTimesYearY").Value);

                    m.CreateTimesMonthX = Convert.ToInt32(item.Element("CreateTimesMonthX").Value);
                    m.CreateTimesMonthY = Convert.ToInt32(item.Element("CreateTimesMonthY").Value);

                    m.CreateTimesDayX = Convert.ToInt32(item.Element("CreateTimesDayX").Value);
                    m.CreateTimesDayY = Convert.ToInt32(item.Element("CreateTimesDayY").Value);

                    m.ColorR = Convert.ToInt32(item.Element("ColorR").Value);
                    m.ColorG = Convert.ToInt32(item.Element("ColorG").Value);
                    m.ColorB = Convert.ToInt32(item.Element("ColorB").Value);
                }
            }

            //显示学生信息
            {
                DAL dal = new DAL();
                {
                    // Asks DAL for the listed columns of the view, passing the key column name and
                    // StuId; only row 0 of table 0 is read.
                    DataSet ds3 = dal.GetFieldByWhereDs("身份证号,姓名,性别,出生日期,学生电话,监护人姓名,与学生关系,家长电话,家庭地址,合计大写,合计小写,FMEMO", "VIEW_SCHOOLwx_STUQUERY", "Ftablename", StuId);


                    if (ds3 != null && ds3.Tables[0].Rows.Count > 0)
                    {
                        // m.StuId is set only when a row is found, which makes it the marker
                        // checked after the catch.
                        m.StuId = StuId;
                        m.Name = ds3.Tables[0].Rows[0]["姓名"].ToString();
                        m.IdCard = ds3.Tables[0].Rows[0]["身份证号"].ToString();
                        m.Sex = ds3.Tables[0].Rows[0]["性别"].ToString();
                        m.Birth = ds3.Tables[0].Rows[0]["出生日期"].ToString();
                        m.StuTel = ds3.Tables[0].Rows[0]["学生电话"].ToString();
                        m.Custodian = ds3.Tables[0].Rows[0]["监护人姓名"].ToString();
                        m.Relation = ds3.Tables[0].Rows[0]["与学生关系"].ToString();
                        m.ParentTel = ds3.Tables[0].Rows[0]["家长电话"].ToString();
                        m.Address = ds3.Tables[0].Rows[0]["家庭地址"].ToString();
                        // CreateTime is the server time as a culture-formatted string; SaveJpg2
                        // parses it back with Convert.ToDateTime under the same culture.
                        m.CreateTime = DateTime.Now.ToString();
                        m.DxCountFee = ds3.Tables[0].Rows[0]["合计大写"].ToString();
                        m.XxCountFee = ds3.Tables[0].Rows[0]["合计小写"].ToString();
                        m.Disease = ds3.Tables[0].Rows[0]["FMEMO"].ToString();
                    }
                    else
                    {
                        CCLog.Error("未找到此信息");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged; the page carries on and relies on the StuId check below.
            CCLog.Error(ex.Message);
        }
        if (string.IsNullOrWhiteSpace(m.StuId))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=没找到注册号");
        }

        // Other form types stop after loading the data and draw nothing.
        if (EsType == "3")
        {
            SaveJpg2(m, EsType, PNum);
        }
    }
    /// <summary>
    /// The template is loaded into memory, drawn on and saved under a new name, so gh3.png itself
    /// is not modified.
    /// </summary>
    private void SaveJpg2(ESGH3 model, string strEsType, string strPNum)
    {
        string SourceFileNameAndPath = Server.MapPath("~/images/es/gh3.png");
        Image imgPhoto = Image.FromFile(SourceFileNameAndPath);
        Graphics grPhoto = Graphics.FromImage(imgPhoto);

        //盖查验章(not in use)
        string zhangjindu = Server.MapPath("~/images/es/gh_yz.png");
        if (File.Exists(zhangjindu))
        {
            Image.FromFile(zhangjindu).Dispose();
        }

        // Year, month and day are taken from this parsed value; the database holds no creation
        // time for the form.
        DateTime CreateTime = Convert.ToDateTime(model.CreateTime);

        // The colour comes from the XML entry, so a missing match gives black text at position
        // 0,0.
        SolidBrush drawBrush = new SolidBrush(Color.FromArgb(model.ColorR, model.ColorG, model.ColorB));
        Font drawFont = new Font("微软雅黑", 9);
        grPhoto.DrawString(model.Disease, drawFont, drawBrush, model.DiseaseX, model.DiseaseY);
        grPhoto.DrawString(CreateTime.Year.ToString(), drawFont, drawBrush, model.CreateTimeYearX, model.CreateTimeYearY);
        // PadLeft(2, '0') keeps the fields two digits wide: month 3 becomes "03", while day 12
        // stays "12".
        grPhoto.DrawString(CreateTime.Month.ToString().PadLeft(2, '0'), drawFont, drawBrush, model.CreateTimeMonthX, model.CreateTimeMonthY);
        grPhoto.DrawString(CreateTime.Day.ToString().PadLeft(2, '0'), drawFont, drawBrush, model.CreateTimeDayX, model.CreateTimeDayY);
        // The same date is drawn a second time at the CreateTimes positions.
        grPhoto.DrawString(CreateTime.Year.ToString(), drawFont, drawBrush, model.CreateTimesYearX, model.CreateTimesYearY);
        grPhoto.DrawString(CreateTime.Month.ToString().PadLeft(2, '0'), drawFont, drawBrush, model.CreateTimesMonthX, model.CreateTimesMonthY);
        grPhoto.DrawString(CreateTime.Day.ToString().PadLeft(2, '0'), drawFont, drawBrush, model.CreateTimesDayX, model.CreateTimesDayY);
        //签名处
        string imgFolder = Server.MapPath("~") + "/Upload/Img";
        // The signature is expected at Upload/Img/{esType}-{sId}.png, for example esType 3 and sId
        // 100 give "3-100.png"; if the file is absent, the form is saved without it.
        string file = Server.MapPath("~/Upload/Img/" + strEsType + "-" + StuId + ".png");
        if (IsInsideFolder(imgFolder, file) && File.Exists(file))
        {
            Image signImage = Image.FromFile(file);
            // The signature is scaled to fit a fixed 75×50 box with its top-left corner at
            // (565,1004) in template pixels, whatever the size of the source image.
            grPhoto.DrawImage(signImage, new Rectangle(565, 1004, 75, 50));
            signImage.Dispose();
        }

        // The output name adds the page number: esType 3, sId 100 and p 2 give "3-100-2.jpg". Each
        // p value keeps its own preview, and a repeat with the same p overwrites it.
        string strName = string.Format("{0}-{1}-{2}.jpg", strEsType, model.StuId, strPNum);
        string savePath = Server.MapPath("~") + string.Format(@"/Upload/Img/{0}", strName);
        // sId and p come from the query string, so the full path is checked to stay under
        // Upload/Img before writing; otherwise only a log entry is made.
        if (IsInsideFolder(imgFolder, savePath))
        {
            imgPhoto.Save(savePath, ImageFormat.Jpeg);
        }
        else
        {
            CCLog.Error("文件名无效");
        }
        drawFont.Dispose();
        drawBrush.Dispose();
        grPhoto.Dispose();
        imgPhoto.Dispose();
    }
    /// <summary>
    /// Both paths are normalised by Path.GetFullPath, which resolves ".." segments, and the folder
    /// gets exactly one trailing separator before a case-insensitive prefix test. For example,
    /// folder X\Upload\Img becomes X\Upload\Img\, so X\Upload\Img\3-100.png passes, while
    /// X\Upload\Img2\a.png fails because the separator is part of the prefix.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
    }
    //文件下载
    private void FileDownload(string fileName, string downName)
    {
        FileInfo fi = new FileInfo(fileName);
        // A missing file gets status 404, and Response.End stops the request before any download
        // headers are set.
        if (!fi.Exists) { Response.StatusCode = 404; Response.End(); }
        Response.Clear();
        Response.ClearHeaders();
        // With buffering off, the file is sent as it is written instead of being held in memory
        // first.
        Response.Buffer = false;
        Response.ContentType = "application/octet-stream";
        // UrlEncode with UTF-8 keeps non-ASCII file names valid inside the header.
        Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(downName, System.Text.Encoding.UTF8));
        // Content-Length comes from FileInfo, so the client knows the full size before the body
        // arrives.
        Response.AppendHeader("Content-Length", fi.Length.ToString());
        Response.WriteFile(fi.FullName);
        Response.Flush();
        //一定要增加这行，否则会有Http异常
        Response.End();
    }
}
/// <summary>
/// Holds each form value beside its X/Y drawing position in template pixels. ColorR, ColorG and
/// ColorB go straight to Color.FromArgb, which throws ArgumentException for values outside 0–255.
/// </summary>
public class ESGH3
{
    public string ID { get; set; }
    public string StuId { get; set; }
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
    public string Relation { get; set; }
    public int RelationX { get; set; }
    public int RelationY { get; set; }
    public string ParentTel { get; set; }
    public int ParentTelX { get; set; }
    public int ParentTelY { get; set; }
    public string Address { get; set; }
    public int AddressX { get; set; }
    public int AddressY { get; set; }
    public string CreateTime { get; set; }
    public int CreateTimeYearX { get; set; }
    public int CreateTimeYearY { get; set; }
    public int CreateTimeMonthX { get; set; }
    public int CreateTimeMonthY { get; set; }
    public int CreateTimeDayX { get; set; }
    public int CreateTimeDayY { get; set; }
    public int CreateTimesYearX { get; set; }
    public int CreateTimesYearY { get; set; }
    public int CreateTimesMonthX { get; set; }
    public int CreateTimesMonthY { get; set; }
    public int CreateTimesDayX { get; set; }
    public int CreateTimesDayY { get; set; }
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
    public string Disease { get; set; }
    public int DiseaseX { get; set; }
    public int DiseaseY { get; set; }
    public int ColorR { get; set; }
    public int ColorG { get; set; }
    public int ColorB { get; set; }
}
