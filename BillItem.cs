/*
 * Holds the data for one bill: date, number, labelled amounts, total, school, operator, student
 * and contact fields, and two free-text comments. GetComment breaks a comment into lines of a
 * given width.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Web;
using DataAccess;
using Utility;

public class BillItem
{
    public DateTime Date { get; set; }
    public string BillNo { get; set; }
    public string Tip { get; set; }
    /// <summary>
    /// Each entry pairs a text label with a decimal amount; Total is a separate property and
    /// nothing here sums Items.
    /// </summary>
    public List<Tuple<string, decimal>> Items { get; set; }
    public decimal Total { get; set; }
    public string School { get; set; }
    public string Oper1 { get; set; }
    public string Oper2 { get; set; }
    public int Num { get; set; }
    public string IdCard { get; set; }
    public string StuName { get; set; }
    public string StuSex { get; set; }
    public string StuClass { get; set; }
    public string Comment1 { get; set; }
    public string Comment2 { get; set; }
    public string BillUrl { get; set; }
    public string YzUrl { get; set; }
    public string PayType { get; set; }
    public string StuTerm { get; set; }
    public string ParentTel { get; set; }
    public string ItemFee { get; set; }
    public string WorkUnitName { get; set; }  //单位名称
    public string StuQQ { get; set; } //学生QQ
    public string ZsTeacher { get; set; }  //招生老师姓名
    public string ZsTeacherTel { get; set; }  //招生老师电话
    public BillItem()
    {
        // Starts Items as an empty list so callers can add entries at once.
        Items = new List<Tuple<string, decimal>>();
    }

    /// <summary>
    /// 备注信息
    /// </summary>
    public string GetComment(string com, int len)
    {
        string result = string.Empty;
        string temp = com;
        if (string.IsNullOrWhiteSpace(com)) return "";
        // len must be positive, or temp never shrinks. Example: 25 characters with len 10 gives
        // two 10-character chunks, each followed by "\n\r", then the last 5 characters.
        while (temp.Length > len)
        {
            result += temp.Substring(0, len) + "\n\r";
            temp = temp.Substring(len, temp.Length - len);
        }
        // The remainder of at most len characters is appended with no trailing break.
        result = result + temp;
        return result;
    }
}
