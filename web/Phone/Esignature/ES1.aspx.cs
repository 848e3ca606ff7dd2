/*
 * Serves signed-contract images for a phone page, in one of two modes chosen by the query string.
 * With a "t" parameter, Page_Load takes the student id from the file name, may check that the
 * logged-in user is bound to that student, and sends the file from Upload/Img through
 * FileDownload. Otherwise it requires esType, p and sId, then fills an ES1 model with drawing
 * positions and text colour from XmlSet/ES.xml and with student data from a database view. Only
 * for type "2" does SaveJpg2 draw those values onto a template PNG and save it as
 * "{type}-{id}-{page}.jpg", the same name format the "t" branch parses back.
 */
using System;
using System.Web.UI;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

public partial class Phone_Esignature_ES1 : System.Web.UI.Page
{
    protected string StuId = string.Empty;
    protected string EsType = string.Empty;
    protected string PNum = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        // The model starts with every coordinate at 0 and every string null, and any field not
        // filled below keeps that value.
        ES1 model = new ES1();
        string t = Request.QueryString["t"];
        //安全模式：注册号须为当前登录用户绑定的学生
        string strIsSafeModeUse = ConfigHelper.GetValue("IsSafeModeUse");
        // A missing or blank setting counts as "0". The ownership checks below run only when the
        // value is "0", so any other value skips them.
        strIsSafeModeUse = !string.IsNullOrWhiteSpace(strIsSafeModeUse) ? strIsSafeModeUse : "0";
        if (!string.IsNullOrEmpty(t))
        {
            // Example: t "2-S001-1.jpg" becomes "2-S001-1", then "S001-1" after the first '-', and
            // the check below takes "S001" (the text before the last '-').
            string tStuId = Path.GetFileNameWithoutExtension(t);
            tStuId = tStuId.Substring(tStuId.IndexOf('-') + 1);
            // If no '-' is left, LastIndexOf returns -1 and Math.Max turns it into 0, so an empty
            // id goes to IsUsers instead of Substring throwing.
            if (strIsSafeModeUse == "0" && !new DAL().IsUsers(tStuId.Substring(0, Math.Max(0, tStuId.LastIndexOf('-'))), Utility.SessionUtil.GetCurrentUser()))
            {
                // Response.Redirect ends the request here, so an unbound user never reaches the
                // download.
                Response.Redirect("/phone/default.aspx");
            }
            // Path.GetFileName keeps only the file-name part of t, so the file is looked up
            // directly inside Upload/Img.
            string fileName = Server.MapPath("~") + string.Format("/Upload/Img/{0}", Path.GetFileName(t));
            FileDownload(fileName, t);

            return;
        }

        EsType = Request.QueryString["esType"];

        // Each of these three redirects ends the request, so the code below runs only when esType,
        // p and sId are all present.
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
        if (strIsSafeModeUse == "0" && !new DAL().IsUsers(StuId, Utility.SessionUtil.GetCurrentUser()))
        {
            Response.Redirect("/phone/default.aspx");
        }

        try
        {
            string datapath = Server.MapPath("~/XmlSet/ES.xml");
            XElement xeles = XElement.Load(datapath);
            var query = from ele in xeles.Elements()
                        select ele;
            // Every child whose ID equals EsType is copied in, so with duplicates the last one
            // wins. With no match, all positions stay 0 and the colour stays 0,0,0, which is
            // black.
            foreach (var ele in query)
            {
                if (ele.Element("ID").Value == EsType)
                {
                    // A missing element makes .Value throw, and non-numeric text makes
                    // Convert.ToInt32 throw; either way the catch below logs it and StuId stays
                    // empty.
                    model.NameX = Convert.ToInt32(ele.Element("NameX").Value);
                    model.NameY = Convert.ToInt32(ele.Element("NameY").Value);
                    model.SexX = Convert.ToInt32(ele.Element("SexX").Value);
                    model.SexY = Convert.ToInt32(ele.Element("SexY").Value);
                    model.BirthX = Convert.ToInt32(ele.Element("BirthX").Value);
                    model.BirthY = Convert.ToInt32(ele.Element("BirthY").Value);
                    model.IdCardX = Convert.ToInt32(ele.Element("IdCardX").Value);
                    model.IdCardY = Convert.ToInt32(ele.Element("IdCardY").Value);
                    model.StuTelX = Convert.ToInt32(ele.Element("StuTelX").Value);
                    model.StuTelY = Convert.ToInt32(ele.Element("StuTelY").Value);
                    model.CustodianX = Convert.ToInt32(ele.Element("CustodianX").Value);
                    model.CustodianY = Convert.ToInt32(ele.Element("CustodianY").Value);
                    model.RelationX = Convert.ToInt32(ele.Element("RelationX").Value);
                    model.RelationY = Convert.ToInt32(ele.Element("RelationY").Value);
                    model.ParentTelX = Convert.ToInt32(ele.Element("ParentTelX").Value);
                    model.ParentTelY = Convert.ToInt32(ele.Element("ParentTelY").Value);
                    model.AddressX = Convert.ToInt32(ele.Element("AddressX").Value);
                    model.AddressY = Convert.ToInt32(ele.Element("AddressY").Value);
                    model.DxCountFeeX = Convert.ToInt32(ele.Element("DxCountFeeX").Value);
                    model.DxCountFeeY = Convert.ToInt32(ele.Element("DxCountFeeY").Value);
                    model.XxCountFeeX = Convert.ToInt32(ele.Element("XxCountFeeX").Value);
                    model.XxCountFeeY = Convert.ToInt32(ele.Element("XxCountFeeY").Value);
                    model.HotelFeeX = Convert.ToInt32(ele.Element("HotelFeeX").Value);
                    model.HotelFeeY = Convert.ToInt32(ele.Element("HotelFeeY").Value);
                    model.FoodFeeX = Convert.ToInt32(ele.Element("FoodFeeX").Value);
                    model.FoodFeeY = Convert.ToInt32(ele.Element("FoodFeeY").Value);
                    model.DaiSouFeeX = Convert.ToInt32(ele.Element("DaiSouFeeX").Value);
                    model.DaiSouFeeY = Convert.ToInt32(ele.Element("DaiSouFeeY").Value);
                    model.BegTimeYearX = Convert.ToInt32(ele.Element("BegTimeYearX").Value);
                    model.BegTimeYearY = Convert.ToInt32(ele.Element("BegTimeYearY").Value);
                    model.BegTimeMonthX = Convert.ToInt32(ele.Element("BegTimeMonthX").Value);
                    model.BegTimeMonthY = Convert.ToInt32(ele.Element("BegTimeMonthY").Value);
                    model.BegTimeDayX = Convert.ToInt32(ele.Element("BegTimeDayX").Value);
                    model.BegTimeDayY = Convert.ToInt32(ele.Element("BegTimeDayY").Value);
                    model.ColorR = Convert.ToInt32(ele.Element("ColorR").Value);
                    model.ColorG = Convert.ToInt32(ele.Element("ColorG").Value);
                    model.ColorB = Convert.ToInt32(ele.Element("ColorB").Value);
                }
            }


            DAL dal = new DAL();
            // Only the first row of the first table is used, even if the view returns several rows
            // for this id.
            System.Data.DataSet ds1 = dal.GetFieldByWhereDs("身份证号,姓名,性别,出生日期,学生电话,监护人姓名,与学生关系,家长电话,家庭地址,合计大写,合计小写",
                            "VIEW_SCHOOLwx_STUQUERY", "Ftablename", StuId);
            if (ds1 != null && ds1.Tables[0].Rows.Count > 0)
            {
                model.StuId = StuId;
                model.Name = ds1.Tables[0].Rows[0]["姓名"].ToString();
                model.IdCard = ds1.Tables[0].Rows[0]["身份证号"].ToString();
                model.Sex = ds1.Tables[0].Rows[0]["性别"].ToString();
                model.Birth = ds1.Tables[0].Rows[0]["出生日期"].ToString();
                model.StuTel = ds1.Tables[0].Rows[0]["学生电话"].ToString();
                model.Custodian = ds1.Tables[0].Rows[0]["监护人姓名"].ToString();
                model.Relation = ds1.Tables[0].Rows[0]["与学生关系"].ToString();
                model.ParentTel = ds1.Tables[0].Rows[0]["家长电话"].ToString();
                model.Address = ds1.Tables[0].Rows[0]["家庭地址"].ToString();
                model.DxCountFee = ds1.Tables[0].Rows[0]["合计大写"].ToString();
                model.XxCountFee = ds1.Tables[0].Rows[0]["合计小写"].ToString();
                // The current time is stored as a string in the server culture, and SaveJpg2
                // parses it back with the same culture to draw the signing date.
                model.BegTime = DateTime.Now.ToString();
            }
            else
            {
                // A missing record is only logged here; StuId stays empty, so the check after the
                // try sends the user to the error page.
                CCLog.Error("未找到此信息");
                
            }
        }
        catch (Exception buex)
        {
            CCLog.Error(buex.Message);
        }

        // StuId is set only when the lookup found a row, so an empty value here covers a missing
        // record, a bad XML file or a database error.
        if (string.IsNullOrWhiteSpace(model.StuId))
        {
            Response.Redirect("/Phone/Esignature/Err.aspx?info=没找到注册号");
        }
        // Other types pass the same checks and lookup but produce no image.
        if (EsType == "2")//如果分类为显示(学生压线)
        {
            SaveJpg2(model, EsType, PNum);
        }
    }

    /// <summary>
    /// 生成输出合同图片
    /// </summary>
    /// <param name="model">参数模型</param>
    /// <param name="strEsType">分类</param>
    /// <param name="strPageNum">分页</param>
    private void SaveJpg2(ES1 model, string strEsType, string strPageNum)
    {

        // Image.FromFile keeps the template file open until image.Dispose. The drawing changes
        // only the copy in memory, so the PNG on disk stays the same for every request.
        string strES_Path_Cr = Server.MapPath("~/images/es/ashq1.png");
        Image image = Image.FromFile(strES_Path_Cr);
        Graphics g = Graphics.FromImage(image);

        DateTime dt1 = Convert.ToDateTime(model.BegTime);
        // Color.FromArgb throws ArgumentException if any channel read from ES.xml is outside
        // 0–255.
        SolidBrush brush = new SolidBrush(Color.FromArgb(model.ColorR, model.ColorG, model.ColorB));
        Font font = new Font("微软雅黑", 9.00f);

        // Each X/Y pair from ES.xml is the top-left pixel position of its text on the template,
        // and every field uses the same font and colour.
        g.DrawString(model.Name, font, brush, model.NameX, model.NameY);//姓名
        g.DrawString(model.Sex, font, brush, model.SexX, model.SexY);//性别
        g.DrawString(model.Birth, font, brush, model.BirthX, model.BirthY);//出生日期
        g.DrawString(model.IdCard, font, brush, model.IdCardX, model.IdCardY);//身份证号码
        g.DrawString(model.StuTel, font, brush, model.StuTelX, model.StuTelY);//学生电话
        g.DrawString(model.Custodian, font, brush, model.CustodianX, model.CustodianY);//监护人姓名
        g.DrawString(model.Relation, font, brush, model.RelationX, model.RelationY);//监护关系
        g.DrawString(model.ParentTel, font, brush, model.ParentTelX, model.ParentTelY);//家长电话
        g.DrawString(model.Address, font, brush, model.AddressX, model.AddressY);//家庭地址
        g.DrawString(model.DxCountFee, font, brush, model.DxCountFeeX, model.DxCountFeeY);//合计费用(大写金额)
        g.DrawString(model.XxCountFee, font, brush, model.XxCountFeeX, model.XxCountFeeY);//合计费用(小写金额)
        g.DrawString(model.HotelFee, font, brush, model.HotelFeeX, model.HotelFeeY);//住宿费
        g.DrawString(model.FoodFee, font, brush, model.FoodFeeX, model.FoodFeeY);//餐饮费
        g.DrawString(model.DaiSouFee, font, brush, model.DaiSouFeeX, model.DaiSouFeeY);//代办费
        g.DrawString(dt1.Year.ToString(), font, brush, model.BegTimeYearX, model.BegTimeYearY);//签字年
        // Month and day are padded to two digits, so 5 March prints "03" and "05"; the year is
        // drawn as is.
        g.DrawString(dt1.Month.ToString().PadLeft(2, '0'), font, brush, model.BegTimeMonthX, model.BegTimeMonthY);//签字月
        g.DrawString(dt1.Day.ToString().PadLeft(2, '0'), font, brush, model.BegTimeDayX, model.BegTimeDayY);//签字日

        // Example: type "2", id "S001", page "1" gives "2-S001-1.jpg". Path.GetFileName keeps only
        // the part after any directory separator.
        string fileName = Path.GetFileName(string.Format("{0}-{1}-{2}.jpg", strEsType, model.StuId, strPageNum));
        image.Save(Server.MapPath("~") + string.Format("/Upload/Img/{0}", fileName), ImageFormat.Jpeg);
        // Disposing releases the GDI+ handles and frees the template file.
        font.Dispose();
        brush.Dispose();
        g.Dispose();
        image.Dispose();

    }

    /// <summary>
    /// 下载图片
    /// </summary>
    /// <param name="fileName">文件物理路径</param>
    /// <param name="downName">文件名</param>
    private void FileDownload(string fileName, string downName)
    {
        // fileName is the physical path; downName is the raw "t" value and is used only as the
        // name the browser sees.
        FileInfo fileInfo = new FileInfo(fileName);
        // Response.End stops the request, so a missing file returns 404 with no body and the code
        // below does not run.
        if (!fileInfo.Exists) { Response.StatusCode = 404; Response.End(); }

        // Clearing drops any content and headers written so far, so the response carries only the
        // file bytes.
        Response.Clear();
        Response.ClearHeaders();
        // With buffering off, the file is sent to the client as it is written instead of being
        // held in memory first.
        Response.Buffer = false;
        Response.ContentType = "application/octet-stream";
        // The name is URL-encoded as UTF-8 so characters outside ASCII fit in the header.
        Response.AppendHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(downName, System.Text.Encoding.UTF8));
        Response.AppendHeader("Content-Length", fileInfo.Length.ToString());
        Response.WriteFile(fileInfo.FullName);
        Response.Flush();
        // Response.End finishes the request, so no page markup is added after the file.
        Response.End();
    }

}

/// <summary>
/// ES 的摘要说明
/// </summary>
public class ES1
{
	#region 参数定义

    public string ID { get; set; }
    public string StuId { get; set; }//注册号
    public string Name { get; set; } //姓名
    /// <summary>
    /// The X/Y pairs are pixel positions on the template image passed to Graphics.DrawString, not
    /// positions on a web page.
    /// </summary>
    public int NameX { get; set; } //相对站点横坐标
    public int NameY { get; set; }//相对站点纵坐标
    public string IdCard { get; set; } //身份证
    public int IdCardX { get; set; } //相对站点横坐标
    public int IdCardY { get; set; }//相对站点纵坐标
    public string Sex { get; set; }  //性别
    public int SexX { get; set; } //相对站点横坐标
    public int SexY { get; set; }//相对站点纵坐标
    public string Birth { get; set; }  //出生日期
    public int BirthX { get; set; } //相对站点横坐标
    public int BirthY { get; set; }//相对站点纵坐标
    public string StuTel { get; set; }     //学生电话
    public int StuTelX { get; set; } //相对站点横坐标
    public int StuTelY { get; set; }//相对站点纵坐标
    public string Custodian { get; set; } //监护人姓名
    public int CustodianX { get; set; } //相对站点横坐标
    public int CustodianY { get; set; }//相对站点纵坐标
    public string Relation { get; set; }  //监护关系
    public int RelationX { get; set; } //相对站点横坐标
    public int RelationY { get; set; }//相对站点纵坐标
    public string ParentTel { get; set; } //父母电话
    public int ParentTelX { get; set; } //相对站点横坐标
    public int ParentTelY { get; set; }//相对站点纵坐标
    public string Address { get; set; }  //家庭地址
    public int AddressX { get; set; } //相对站点横坐标
    public int AddressY { get; set; }//相对站点纵坐标
    /// <summary>
    /// Holds DateTime.Now as a string in the server culture, and it must parse back with
    /// Convert.ToDateTime.
    /// </summary>
    public string BegTime { get; set; }
    public int BegTimeYearX { get; set; } //相对站点横坐标
    public int BegTimeYearY { get; set; }//相对站点纵坐标
    public int BegTimeMonthX { get; set; } //相对站点横坐标
    public int BegTimeMonthY { get; set; }//相对站点纵坐标
    public int BegTimeDayX { get; set; } //相对站点横坐标
    public int BegTimeDayY { get; set; }//相对站点纵坐标
    public string DxCountFee { get; set; } //合计费用(大写金额)
    public int DxCountFeeX { get; set; } //相对站点横坐标
    public int DxCountFeeY { get; set; }//相对站点纵坐标
    public string XxCountFee { get; set; } //合计费用(小写金额)
    public int XxCountFeeX { get; set; } //相对站点横坐标
    public int XxCountFeeY { get; set; }//相对站点纵坐标
    public string HotelFee { get; set; } //住宿费
    public int HotelFeeX { get; set; } //相对站点横坐标
    public int HotelFeeY { get; set; }//相对站点纵坐标
    public string FoodFee { get; set; } //餐饮费
    public int FoodFeeX { get; set; } //相对站点横坐标
    public int FoodFeeY { get; set; }//相对站点纵坐标
    public string DaiSouFee { get; set; } //代办费
    public int DaiSouFeeX { get; set; } //相对站点横坐标
    public int DaiSouFeeY { get; set; }//相对站点纵坐标
    /// <summary>
    /// Each channel goes to Color.FromArgb and must be 0–255.
    /// </summary>
    public int ColorR { get; set; } //颜色值R
    public int ColorG { get; set; } //颜色值G
    public int ColorB { get; set; } //颜色值B

    #endregion

}
