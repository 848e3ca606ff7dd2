/*
 * Serves as the data layer for a school fee, payment, attendance and mobile-account service. Every
 * method either builds SQL text with ? markers or an exec of a stored procedure, then passes it
 * with its values to the single du object. It returns the raw DataSet or DataTable, a count, or
 * the first result row unpacked into a bool, number or Tuple. The first GetData argument names the
 * result table, and most callers read it back through Tables[that same name]. Payment and fee-plan
 * methods catch exceptions, log them through CCLog and return zero or empty defaults; the other
 * methods let exceptions reach the caller. Several methods share the comma-separated user_ids list
 * in w_user, which IsUsers, SaveUsers and DelStu all read or rewrite.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using PubUnit;

/// <summary>
/// DAL 的摘要说明
/// </summary>
public class DAL
{
    /// <summary>
    /// The only state the class keeps. Every query and statement below goes through this one
    /// object, so each DAL instance has its own executor and the methods share nothing else.
    /// </summary>
    private DynamicUpdate.DynamicUpdate du = null;

    public DAL()
    {
        // The SQL Server executor matches the T-SQL the class writes, such as top, row_number(),
        // getdate(), dateadd and charindex, so a different executor would need those statements
        // rewritten.
        du = new DynamicUpdate.DynamicUpdateSQLServer(); ;
    }

    #region WechatToken

    /// <summary>
    /// 保存Token
    /// </summary>
    /// <param name="appid">appid</param>
    /// <param name="access_token">access_token</param>
    /// <param name="expires_in">有效期</param>
    /// <returns></returns>
    public int SaveWechatToken(string appid, string access_token, long expires_in)
    {
        int lngResult = 0;
        string strDelSQL = "delete w_wechat_token where appid=?";
        string strInsSQL = "insert into w_wechat_token (appid, access_token, expires_in) values(?, ?, ?)";
        // The two statement strings and the two argument arrays are parallel: index 0 of the
        // values feeds the delete and index 1 feeds the insert. Deleting first leaves one token
        // row per appid, not a growing history.
        du.ExecSQL(new string[] { strDelSQL, strInsSQL }, new object[][] { new object[] { appid }, new object[] { appid, access_token, expires_in } });
        return lngResult;
    }
    #endregion

    #region 获取Token
    /// <summary>
    /// 获取Token
    /// </summary>
    /// <param name="appid">appid</param>
    /// <returns></returns>
    public DataSet GetWechatToken(string appid)
    {
        string strSql = @"select appid, access_token, expires_in from w_wechat_token where appid=? and expires_in>?";
        // The cut-off is computed on the application clock and converted by
        // UtilHelper.FromDateTime, so expires_in must be stored in the same form that conversion
        // yields. An empty table means no usable token for that appid.
        DataSet ds = du.GetData("w_wechat_token", strSql, new object[] { appid, UtilHelper.FromDateTime(DateTime.Now.AddMinutes(5)) });//有效时长小5分钟的要更新一下
        return ds;
    }
    #endregion

    #region 获取在线打卡的人员工号
    /// <summary>
    /// 获取在线打卡的人员
    /// </summary>
    /// <param name="mobile_phone">人员工号</param>
    /// <returns></returns>
    public DataSet GetUserVaild(string mobile_phone)
    {
        string strSql = "select top 1 AUTOID, STUFF_NAME " +
            "from PRP_STUFF_INFO where AUTOID=? ";
        // The value is compared with AUTOID, whatever the parameter name says. top 1 limits the
        // DataSet to at most one row, and an unknown value gives an empty table rather than an
        // error.
        DataSet ds = du.GetData("PRP_STUFF_INFO", strSql, mobile_phone);
        return ds;
    }
    #endregion

    #region 是否已打卡
    /// <summary>
    /// 是否已打卡
    /// </summary>
    /// <param name="Gvs_userName">工号</param>
    /// <param name="ComputerName">计算机名</param>
    /// <param name="IPADDRESS">打卡者IP</param>
    /// <returns></returns>
    public int SaveKaoQin(string Gvs_userName, string ComputerName, string IPADDRESS)
    {
        string strSql = "exec sp_crm_dkhand_app ?, ?, ?";
        // Takes FRESULT from the first row the procedure returns. An empty result throws when
        // Rows[0] is read, and a value outside the Int16 range throws OverflowException in
        // Convert.ToInt16 before it is widened to int.
        return Convert.ToInt16(du.GetData("PRP_SYS_KQ", strSql, Gvs_userName, ComputerName, IPADDRESS).Tables["PRP_SYS_KQ"].Rows[0]["FRESULT"]);
    }
    #endregion


    #region 查询
    /// <summary>
    /// 查询
    /// </summary>
    /// <param name="queryStr">工号</param>
    /// <returns></returns>
    public DataTable QueryDaKa(string queryStr, int page, int pageSize)
    {
        // The inner query numbers one operator's records for the current calendar month, newest
        // first. The outer query keeps one page of them. ComputerName is returned under the
        // heading 事由备注.
        string strSql = " select 操作员姓名,考勤时间,考勤结果,IPADDRESS,ComputerName as 事由备注 from" +
                        "(select row_number() over(order by 考勤时间 desc) as rownumber, * from PRP_SYS_KQ " +
                        " where year(考勤时间)=year(GETDATE()) and month(考勤时间)=month(GETDATE()) and 操作员姓名 = ?) as tb " +
                        " where rownumber between ? and ? ";
        // Converts the page number to a row range. For example, page 2 with pageSize 10 gives rows
        // 11 to 20. Page 0 gives -9 to 0, and since row_number starts at 1 that returns no rows.
        return du.GetData("PRP_SYS_KQ", strSql, queryStr, (page - 1) * pageSize + 1, page * pageSize).Tables["PRP_SYS_KQ"];
    }
    #endregion  

    #region 获取三张表的公共方法
    public DataSet GetFieldByWhereDs(string GetFieldName, string strTableName, string strWhereField, long lWhereValue)
    {
        // Only the value is passed as a parameter. The column list, table and filter column are
        // pasted into the text, so they must be valid identifiers when the call is built. The
        // result table is named after strTableName.
        string strSql = string.Format(" SELECT {0} FROM {1} where {2} =?", GetFieldName, strTableName, strWhereField, lWhereValue);
        DataSet ds = du.GetData(strTableName, strSql, lWhereValue);
        return ds;
    }
    public DataSet GetFieldByWhereDs(string GetFieldName, string strTableName, string strWhereField, string strWhereValue)
    {
        string strSql = string.Format(" SELECT {0} FROM {1} where {2} =?", GetFieldName, strTableName, strWhereField);
        // The same query with a string filter value. It follows the same rules for the pasted
        // column and table names.
        DataSet ds = du.GetData(strTableName, strSql, strWhereValue);
        return ds;
    }
    public DataSet GetFieldByTwoWhereDs(string GetFieldName, string strTableName, string strWhereField1, string strWhereValue1, string strWhereField2, string strWhereValue2)
    {
        // Both filter columns are pasted into the text, and the two values fill the ? markers in
        // order. The rows must match both equalities.
        string strSql = string.Format(" SELECT {0} FROM {1} where {2} =? and {3} =? ", GetFieldName, strTableName, strWhereField1, strWhereField2);
        DataSet ds = du.GetData(strTableName, strSql, strWhereValue1, strWhereValue2);
        return ds;
    }


    public string GetFieldByWhere(string strTableField, string strTableName, string strWhereField, string strWhereValue)
    {
        string Result = "";
        string strSql = string.Format(" SELECT {0} FROM {1} where {2} =?", strTableField, strTableName, strWhereField, strWhereValue);
        DataSet ds = du.GetData(strTableName, strSql, strWhereValue);
        // strTableField is used both as the select list and as the column read from the row. It
        // must therefore be a single column or alias: a list such as "a,b" would select two
        // columns and then fail on Rows[0]["a,b"].
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            // Only the first row is read, and no ordering is applied. An empty result, or a null
            // DataSet, gives the empty string instead.
            Result = ds.Tables[0].Rows[0][strTableField].ToString();
        }
        else
        {
            Result = "";
        }

        return Result;
    }
    public bool GetFieldByWhere(string strTableName, string strWhereField, string strWhereValue)
    {
        bool Result = false;
        // COUNT(0) always yields exactly one row, so the else branch is reached only through a
        // null DataSet. The method reports true when at least one row matches.
        string strSql = string.Format(" SELECT COUNT(0) AS Num FROM {0} where {1} =?", strTableName, strWhereField, strWhereValue);
        DataSet ds = du.GetData(strTableName, strSql, strWhereValue);
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            if (Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]) > 0)
            {
                Result = true;
            }
        }
        else
        {
            Result = false;
        }

        return Result;
    }
    public bool GetFieldByWheres(string strTableName, string strWhereField1, string strWhereValue1, string strWhereField2, string strWhereValue2)
    {
        bool Result = false;
        // Counts rows that match both column/value pairs. The extra format arguments after the two
        // column names do not appear in the text, so only the two ? values reach the query.
        string strSql = string.Format(" SELECT COUNT(0) AS Num FROM {0} where {1} =? and {2} =? ", strTableName, strWhereField1, strWhereField2, strWhereValue1, strWhereValue1, strWhereValue2);
        DataSet ds = du.GetData(strTableName, strSql, strWhereValue1, strWhereValue2);
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            if (Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]) > 0)
            {
                Result = true;
            }
        }
        else
        {
            Result = false;
        }

        return Result;
    }
    public int EditFieldByWhere(string strTableName, string strTableField, long lTableValue, string strWhere)
    {
        // In this overload the number is written straight into the SQL text. strWhere is appended
        // after where exactly as given, so it must be a complete condition such as "id=5".
        string strSql = string.Format("update {0} set {1}={2} where {3}", strTableName, strTableField, lTableValue, strWhere);
        int iResult = du.ExecSQL(strSql);
        return iResult;
    }
    public int EditFieldByWhere(string strTableName, string strTableField, string strTableValue, string strWhere)
    {
        // Here the new value is passed as a parameter. Only the table, column and where text are
        // pasted. The method returns whatever ExecSQL reports.
        string strSql = string.Format("update {0} set {1}=? where {2}", strTableName, strTableField, strWhere);
        int iResult = du.ExecSQL(strSql, new object[] { strTableValue });
        return iResult;
    }
    public bool DelAllFieldByWhere(string strTableName, string strTableField, string strTableValue)
    {
        // strTableValue is placed inside IN (...), so it must already be a comma-separated list.
        // For example, "3,5,7" gives "delete T where id in (3,5,7)". The result is true only when
        // ExecSQL returns more than zero.
        string strSql = string.Format("delete {0} where {1} in ({2})", strTableName, strTableField, strTableValue);
        if (du.ExecSQL(strSql) > 0)
        {
            return true;
        }
        else
        {
            return false;
        }

    }
    public bool DelFieldByWhere(string strTableName, string strWhere)
    {
        // Deletes by a raw condition string. The method reports true only when ExecSQL returns a
        // positive count.
        string strSql = string.Format("delete {0} where {1} ", strTableName, strWhere);
        if (du.ExecSQL(strSql) > 0)
        {
            return true;
        }
        else
        {
            return false;
        }

    }
    #endregion

    /// <summary>
    /// 用户访问
    /// </summary>
    /// <param name="strIp">访问IP</param>
    /// <param name="strCreateTime">访问时间</param>
    /// <returns></returns>
    public int SaveUserHitData(string strIp, string strCreateTime)
    {
        int lngResult = 0;
        string strDelSQL = "delete w_count_hits where source_ip=? and create_time=?";
        string strInsSQL = "insert into w_count_hits (source_ip, hit_num, create_time) values(?, 1, ?)";
        // The delete runs first for the same IP and time, so repeating the call with identical
        // values leaves one row with hit_num 1 instead of a higher count.
        du.ExecSQL(new string[] { strDelSQL, strInsSQL }, new object[][] { new object[] { strIp, strCreateTime }, new object[] { strIp, strCreateTime } });
        return lngResult;
    }

    #region 短信
    /// <summary>
    /// 更新手机验证状态(修改成功或发送失败，1已入账户/3发送失败/'4余额不足/5入账户失败/其他(返回错误码))
    /// </summary>
    /// <param name="mobile_phone">手机号码</param>
    /// <param name="vaild_code">验证码</param>
    /// <param name="state_id">验证状态(修改成功或发送失败，1已入账户/3发送失败/'4余额不足/5入账户失败/其他(返回错误码))</param>
    /// <returns></returns>
    public int UpdateSMSVaildState(string mobile_phone, string vaild_code, string state_id)
    {
        string strSql = "update w_sms_vaild set state_id=? where mobile_phone=? and vaild_code=?";
        // The values are ordered as the ? markers appear: the new state, then the phone number,
        // then the code. Swapping them would update the wrong rows or none.
        return du.ExecSQL(strSql, new object[] { state_id, mobile_phone, vaild_code });
    }

    /// <summary>
    /// 获取用户上次发送短信
    /// </summary>
    /// <param name="mobile_phone"></param>
    /// <returns></returns>
    public DataSet GetLastNsSMSVaild(string mobile_phone, long seconds)
    {
        string strSql = @"select top 1 mobile_phone, send_date, vaild_code, state_id 
from w_sms_vaild
where mobile_phone=?
  and send_date>dateadd(second, ?, getdate())
order by send_date desc";
        // The seconds are negated so that dateadd moves back from now. With seconds = 60, only a
        // code sent within the last minute qualifies, and top 1 with descending send_date keeps
        // the most recent one.
        DataSet ds = du.GetData("w_sms_vaild", strSql, mobile_phone, (-seconds));
        return ds;
    }


    /// <summary>
    /// 新建短信记录
    /// </summary>
    /// <param name="mobile_phone">手机号码</param>
    /// <param name="vaild_code">验证码</param>
    /// <returns></returns>
    public int SaveSMSVaild(string mobile_phone, string vaild_code)
    {
        int lngResult = 0;
        string strDelSQL = "delete w_sms_vaild where mobile_phone=? and send_date=getdate()";
        // The new row gets the server time from getdate() and state '0'. UpdateSMSVaildState later
        // changes that state by phone and code.
        string strInsSQL = "insert into w_sms_vaild (mobile_phone, send_date, vaild_code, state_id) values(?, getdate(), ?, '0')";

        du.ExecSQL(new string[] { strDelSQL, strInsSQL }, new object[][] { new object[] { mobile_phone }, new object[] { mobile_phone, vaild_code } });
        return lngResult;
    }
    #endregion

    #region 获取用户关点
    /// <summary>
    /// 获取用户关点
    /// </summary>
    /// <param name="strUserType">用户类型</param>
    /// <param name="strSfz">身份证</param>
    /// <param name="strMobile">电话</param>
    /// <returns></returns>
    public int CheckUser(string strUserType, string strSfz, string strMobile)
    {
        string strSql = "exec sp_wxcheck_usr ?, ?, ?";
        // Reads the message column of the first row as a number. No rows, or a non-numeric value,
        // throws to the caller because nothing here catches it.
        return Convert.ToInt16(du.GetData("sp_wxcheck_usr", strSql, strUserType, strSfz, strMobile).Tables["sp_wxcheck_usr"].Rows[0]["message"]);
    }

    /// <summary>
    /// 获取用户关点
    /// </summary>
    /// <param name="strUserType">用户类型</param>
    /// <param name="strSfz">身份证</param>
    /// <param name="strMobile">电话</param>
    /// <returns></returns>
    public string GetBegUserID(string strUserType, string strSfz, string strMobile)
    {
        string strResult = string.Empty;
        string strSql = "exec sp_wxcheck_usr ?, ?, ?";
        // Runs the same procedure as CheckUser but reads message2. A caller that needs both values
        // runs the procedure twice. strResult is not part of the result.
        return du.GetData("sp_wxcheck_usr", strSql, strUserType, strSfz, strMobile).Tables["sp_wxcheck_usr"].Rows[0]["message2"].ToString();
    }
    #endregion

    #region 用户查询身份绑定
    /// <summary>
    /// 保存查询用户身份绑定
    /// </summary>
    /// <param name="strTel">电话</param>
    /// <param name="strOpenID">openID</param>
    /// <returns></returns>
    public int[] SaveQueryBind(string strTel, string strOpenID)
    {
        int[] Result = new int[1];
        string strDelSQL = "delete w_user_query where user_tel=? and open_id=?";
        // The delete and insert use the same phone and openID pair, so repeating the call does not
        // duplicate the binding. The returned array is ExecSQL's result for the two statements.
        string strInsSQL = "insert into w_user_query (user_tel, open_id) values(?, ?)";

        //存在空数据的解绑操作
        return Result = du.ExecSQL(new string[] { strDelSQL, strInsSQL }, new object[][] { new object[] { strTel, strOpenID }, new object[] { strTel, strOpenID } });
    }
    /// <summary>
    /// 保存用户绑定的关系
    /// </summary>
    /// <param name="iUserType">用户类型</param>
    /// <param name="strUserID">身份证或电话</param>
    /// <param name="strOpenID">openID</param>
    /// <returns></returns>
    public int SaveWeiXinUser(int iUserType, string strUserID, string strOpenID)
    {
        int lngResult = 0;
        // Only type 1 also fills user_ids, seeding it with the same ID. That comma list is what
        // IsUsers searches and what SaveUsers and DelStu extend or shrink; other types leave it
        // out of the insert.
        if (iUserType == 1)
        {
            string strInsSQL = "insert into w_user (user_type, user_id, open_id,user_ids) values(?, ?, ?, ?)";
            lngResult = du.ExecSQL(strInsSQL, new object[] { iUserType, strUserID, strOpenID, strUserID });
        }
        else
        {
            string strInsSQL = "insert into w_user (user_type, user_id, open_id) values(?, ?, ?)";
            lngResult = du.ExecSQL(strInsSQL, new object[] { iUserType, strUserID, strOpenID });
        }
        return lngResult;
    }

    /// <summary>
    /// 班主任或销售跳转查看学生信息
    /// </summary>
    /// <param name="strStuID">学生ID</param>
    /// <param name="strOpenID">openID</param>
    /// <returns></returns>
    public int SaveTeacherToStu(string strStuID, string strOpenID)
    {
        // Replaces both the current student and the whole user_ids list with one student, and sets
        // user_type to 1 for that openID. Any students merged earlier are dropped from the list.
        string strUpdSQL = "update w_user set user_id=?,user_ids=?,user_type=1 where open_id=?";

        return du.ExecSQL(strUpdSQL, new object[] { strStuID, strStuID, strOpenID });
    }
    #endregion

    #region 应收账查询

    public DataTable GetQueryPayFeeList(string strFtablename, string strTerm)
    {
        string strSQL = "exec BYSCHOOL_ITEMBILLSUM ?,?";
        // Returns the procedure's table as it comes. An empty table means no rows, while a missing
        // table name would give null.
        return du.GetData("BYSCHOOL_ITEMBILLSUM", strSQL, strFtablename, strTerm).Tables["BYSCHOOL_ITEMBILLSUM"];
    }
    #endregion

    #region 电子发票打印列表

    public DataTable GetElectronicBillList(string strFtablename)
    {
        string strLongTimeID = "";
        int iType = (int)InvoiceListEnum.LookAll;
        int iSearchType = (int)InvoiceSearchType.Default;

        // This list call passes an empty first argument and the table name second, with the
        // LookAll and Default enum values as the last two procedure arguments.
        string strSQL = "exec sp_byschool_dzfapiaoface_list ?,?,?,?";
        return du.GetData("sp_byschool_dzfapiaoface_list", strSQL, strLongTimeID, strFtablename, iType, iSearchType).Tables["sp_byschool_dzfapiaoface_list"];
    }

    /// <summary>
    /// 加载未打印的开票列表
    /// </summary>
    /// <param name="strSchoolname"></param>
    /// <param name="strItemid"></param>
    /// <returns></returns>
    public DataTable GetElecInvoiceList(string strSchoolname, string strItemid)
    {
        // Uses the same procedure as GetElectronicBillList, with school name and item ID in the
        // first two positions and the ScanNotPrint list type.
        int iType = (int)InvoiceListEnum.ScanNotPrint;
        int iSearchType = (int)InvoiceSearchType.Default;//电子发票

        string strSQL = "exec sp_byschool_dzfapiaoface_list ?,?,?,?";
        return du.GetData("sp_byschool_dzfapiaoface_list", strSQL, strSchoolname, strItemid, iType, iSearchType).Tables["sp_byschool_dzfapiaoface_list"];
    }
    #endregion
    #region 班级查询/

    public DataSet GetTermList(string strClassName)
    {
        string strSQL = "exec sp_wx_claslist ?";
        return du.GetData("sp_wx_claslist", strSQL, strClassName);
    }

    public DataSet GetClassList(string strFtablename)
    {
        // group by returns each FCITY once. Only '新建' student records with a non-empty FCITY
        // count, and that FCITY must appear as MC under the given FMASTERNAME in
        // TALVEBEX_STOCK_STU.
        string strSQL = "SELECT FCITY  FROM TALVEBEX_CUST_STU WHERE FTYPE='新建' " +
            "and isnull(FCITY,'') !='' " +
            "and FCITY in (select MC FROM TALVEBEX_STOCK_STU where FMASTERNAME =?) " +
            "group by FCITY";
        return du.GetData("TALVEBEX_CUST_STU", strSQL, strFtablename);
    }

    public DataTable GetHeadMasterQuery(string strClassName, string strTermName, int iState, string strSearchName, int page, int pageSize, string strMasterName)
    {
        string strSQL = "exec sp_wx_clasquery ?,?,?,?,?,?,?";
        // Paging, state and search values go to the procedure in this order; the SQL text does no
        // paging itself.
        return du.GetData("sp_wx_clasquery", strSQL, strClassName, strTermName, iState, strSearchName, page, pageSize, strMasterName).Tables["sp_wx_clasquery"];
    }


    public DataTable GetFinanceCount(string strFtablename, string strBegTime, string strEndTime)
    {
        string strSQL = "exec sp_wx_sksum ?,?,?";
        // The begin and end times pass to the procedure as strings, so their format is whatever
        // the procedure accepts.
        return du.GetData("sp_wx_sksum", strSQL, strFtablename, strBegTime, strEndTime).Tables["sp_wx_sksum"];
    }
    #endregion

    #region 在线交费

    /// <summary>
    /// 加载期间
    /// </summary>
    /// <param name="strZcID"></param>
    /// <returns></returns>
    public DataSet GetTermSelect(string strZcID)
    {
        string strSQL = "exec sp_wx_stu_pay_term ?";
        // Returns the whole DataSet, so a caller can reach every table the procedure produces.
        return du.GetData("sp_wx_stu_pay_term", strSQL, strZcID);
    }
    public DataSet GetTermDataList(string strZcID)
    {
        string strSQL = "sp_wx_stu_pay_termlist ?";
        return du.GetData("sp_wx_stu_pay_term", strSQL, strZcID);
    }

    /// <summary>
    /// 加载交费表
    /// </summary>
    /// <param name="strZcID">学生ID</param>
    /// <param name="strTerm">期间选择</param>
    /// <param name="strFeeType">交费类型</param>
    /// <returns></returns>
    public DataTable GetPayFeeList(string strZcID, string strTerm, string strFeeType)
    {
        // Loads the fee rows for one student, period and fee type, in the procedure's argument
        // order.
        string strSQL = "exec SP_PostData_wxSCHOOL_SKFREEselect ?,?,?";
        return du.GetData("SP_PostData_wxSCHOOL_SKFREEselect", strSQL, strZcID, strTerm, strFeeType).Tables["SP_PostData_wxSCHOOL_SKFREEselect"];
    }

    /// <summary>
    /// 生成缴费单
    /// </summary>
    /// <param name="strZcID">学生ID</param>
    /// <param name="strTerm">期间</param>
    /// <param name="strFeeType">缴费类型</param>
    /// <param name="strPayType">交费方式</param>
    /// <param name="strFeeID">缴费单ID</param>
    /// <param name="strFeeMoney">交费金额</param>
    /// <param name="strFITEMTYPE">交费金额'3为学杂费</param>
    /// <returns></returns>
    public DataTable AddPayFee(string strZcID, string strTerm, string strFeeType, string strPayType, string strFeeID, string strFeeMoney, string strFITEMTYPE)
    {
        string strSQL = "exec SP_PostData_wxSCHOOL_SKFREEgetID ?,?,?,?,?,?,?";
        // The procedure's argument order differs from the method's parameter order. Fee type and
        // pay type come first, then student, term, fee ID, money and item type, so reordering
        // these values would pass wrong fields.
        return du.GetData("SP_PostData_wxSCHOOL_SKFREEgetID", strSQL, strFeeType, strPayType, strZcID, strTerm, strFeeID, strFeeMoney, strFITEMTYPE).Tables["SP_PostData_wxSCHOOL_SKFREEgetID"];
    }

    /// <summary>
    /// 按期间收费
    /// </summary>
    /// <param name="strZcID">学生ID</param>
    /// <param name="strTerm">期间</param>
    /// <param name="strPayType">交费方式</param>
    /// <returns></returns>
    public DataTable AddTermPayFee(string strZcID, string strTerm, string strPayType)
    {
        string strSQL = "exec SP_PostData_wxSCHOOL_SKFREEgetPeridID ?,?,?";
        return du.GetData("SP_PostData_wxSCHOOL_SKFREEgetPeridID", strSQL, strZcID, strTerm, strPayType).Tables["SP_PostData_wxSCHOOL_SKFREEgetPeridID"];
    }


    /// <summary>
    /// 返回单据缴费号
    /// </summary>
    /// <param name="strFeeID"></param>
    /// <param name="strRezf_lsh"></param>
    /// <returns></returns>
    public Tuple<int, int, string, string> SuccReturn(string strFeeID, string strRezf_lsh)
    {
        int iState = 0;
        int iBillID = 0;
        string strStuID = string.Empty;
        string strOpenId = string.Empty;
        try
        {
            string strSQL = "exec SP_PostData_wxSCHOOL_SKFREEsucciD ?,?";
            DataSet ds = du.GetData("SP_PostData_wxSCHOOL_SKFREEsucciD", strSQL, strFeeID, strRezf_lsh);
            DataTable dt = ds.Tables["SP_PostData_wxSCHOOL_SKFREEsucciD"];
            // A null DataSet already throws on the table lookup above and lands in the catch. Any
            // failure there, or a DBNull in message or billid, leaves the defaults (0, 0, "", "")
            // in the returned tuple.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                iState = Convert.ToInt32(ds.Tables[0].Rows[0]["message"]);//返回参数会和之前多一个
                iBillID = Convert.ToInt32(ds.Tables[0].Rows[0]["billid"]);//返回参数会和之前多一个
                strStuID = Convert.ToString(ds.Tables[0].Rows[0]["STUID"]);
                strOpenId = Convert.ToString(ds.Tables[0].Rows[0]["open_id"]);
                // Writes the four unpacked values to the log through the Error method after a
                // successful read.
                CCLog.Error("SuccReturn:" + iState.ToString() + "," + iBillID.ToString() + "," + strStuID + "," + strOpenId);
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, int, string, string>(iState, iBillID, strStuID, strOpenId);
    }


    /// <summary>
    /// 返回单据缴费号(补救措施)
    /// </summary>
    /// <param name="strFeeID"></param>
    /// <param name="strRezf_lsh"></param>
    /// <returns></returns>
    public Tuple<int, int> SuccReturn_repair(string strFeeID, string strRezf_lsh)
    {
        int iState = 0;
        int iBillID = 0;
        try
        {
            string strSQL = "exec SP_PostData_wxSCHOOL_SKFREEsucciD_repair ?,?";
            // Follows the same pattern as SuccReturn but reads only message and billid. Exceptions
            // are logged and leave both values at 0.
            DataSet ds = du.GetData("SP_PostData_wxSCHOOL_SKFREEsucciD_repair", strSQL, strFeeID, strRezf_lsh);
            DataTable dt = ds.Tables["SP_PostData_wxSCHOOL_SKFREEsucciD_repair"];
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                iState = Convert.ToInt32(ds.Tables[0].Rows[0]["message"]);//返回参数会和之前多一个
                iBillID = Convert.ToInt32(ds.Tables[0].Rows[0]["billid"]);//返回参数会和之前多一个
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, int>(iState, iBillID);
    }

    /// <summary>
    /// 保存订单数据
    /// </summary>
    /// <param name="strOrderId"></param>
    /// <param name="strWxOrderId"></param>
    /// <param name="strTotalFee"></param>
    /// <returns></returns>
    public int SaveOrder(string strOrderId, string strWxOrderId, string strTotalFee)
    {
        DateTime now = DateTime.Now;
        string strInsSQL = "insert into w_order_query (orderId,wxOrderId,totalFee,CreateTime) values(?, ?, ?, ?)";
        // CreateTime comes from the application clock, not the database server.
        return du.ExecSQL(strInsSQL, new object[] { strOrderId, strWxOrderId, strTotalFee, now });
    }

    #endregion

    #region 开发票


    /// <summary>
    /// 开发票
    /// </summary>
    /// <param name="strBillid">单据ID</param>
    /// <param name="strPBillNo">发票号</param>
    /// <returns></returns>
    public Tuple<int, string> UpdateBillSuccReturn(string strBillid, string strPBillNo)
    {
        int iState = 0;
        string strMsg = string.Empty;
        try
        {
            string strSQL = "exec sp_byschool_dzfapiaoretu_Single ?,?";
            DataSet ds = du.GetData("sp_byschool_dzfapiaoretu_Single", strSQL, strBillid, strPBillNo);
            DataTable dt = ds.Tables["sp_byschool_dzfapiaoretu_Single"];
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                // Takes the state and message from the first row. On an exception or empty result,
                // the tuple stays (0, "").
                iState = Convert.ToInt32(ds.Tables[0].Rows[0]["响应状态"]);
                strMsg = ds.Tables[0].Rows[0]["相应消息"].ToString();
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, string>(iState, strMsg);
    }
    #endregion
    /// <summary>
    /// 检测交费方式
    /// </summary>
    /// <returns></returns>
    public int GetPayType()
    {
        int iResult = 0;
        string strSql = "exec SP_WXZFB_CHECK";
        // The query runs before the try block, so a database failure reaches the caller. Only the
        // conversions inside the loop are caught and logged.
        DataTable dt_Count = du.GetData("SP_WXZFB_CHECK", strSql).Tables["SP_WXZFB_CHECK"];
        int count = dt_Count.Rows.Count;
        try
        {
            // Each row overwrites iResult, so the last row's rmessage wins. No rows leaves 0, and
            // a bad value stops the loop with whatever value was read before it.
            for (int i = 0; i < count; i++)
            {
                iResult = Convert.ToInt32(dt_Count.Rows[i]["rmessage"]);
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return iResult;
    }
    /// <summary>
    /// 解除绑定
    /// </summary>
    /// <param name="strOpenID"></param>
    /// <returns></returns>
    public int[] DelWxUser(string strOpenID)
    {
        int[] Result = new int[1];
        // Removes the binding from both w_user and w_user_query for one openID, in that order, and
        // returns ExecSQL's result for the pair.
        string strDelSQL = "delete w_user where open_id=?";
        string strDelSQL2 = "delete w_user_query where open_id=?";
        return Result = du.ExecSQL(new string[] { strDelSQL, strDelSQL2 }, new object[][] { new object[] { strOpenID }, new object[] { strOpenID } });
    }

    #region 饭卡充值
    /// <summary>
    /// 生成饭卡充值单
    /// </summary>
    /// <param name="strZcID">学生ID</param>
    /// <param name="strFeeMoney">交费金额</param>
    /// <param name="strPayType">交费方式</param>
    /// <returns></returns>
    public DataTable AddCanteenPayFee(string strZcID, string strFeeMoney, string strPayType)
    {
        string strSQL = "exec SP_PostData_wxSCHOOL_Mealcardrecharge ?,?,?";
        // Creates the meal-card top-up for a student, amount and pay type, and returns the
        // procedure's table.
        return du.GetData("SP_PostData_wxSCHOOL_Mealcardrecharge", strSQL, strZcID, strFeeMoney, strPayType).Tables["SP_PostData_wxSCHOOL_Mealcardrecharge"];
    }

    /// <summary>
    /// 返回单据缴费号
    /// </summary>
    /// <param name="strFeeID"></param>
    /// <param name="strMoney"></param>
    /// <param name="strReWxPayNo"></param>
    /// <returns></returns>
    public Tuple<int, string> SuccReturnCanteen(string strFeeID, string strMoney, string strReWxPayNo)
    {
        int iState = 0;
        string strBillID = string.Empty;
        try
        {
            string strSQL = "exec SP_PostData_wxSCHOOL_Mealcardre_retu ?,?,?";
            // Reads Reture_State and Reture_LSH from the first row. The bill number stays a
            // string, and any failure leaves (0, "").
            DataSet ds = du.GetData("SP_PostData_wxSCHOOL_Mealcardre_retu", strSQL, strFeeID, strMoney, strReWxPayNo);
            DataTable dt = ds.Tables["SP_PostData_wxSCHOOL_Mealcardre_retu"];
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                iState = Convert.ToInt32(ds.Tables[0].Rows[0]["Reture_State"]);//返回参数会和之前多一个
                strBillID = ds.Tables[0].Rows[0]["Reture_LSH"].ToString();//返回参数会和之前多一个
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, string>(iState, strBillID);
    }

    #endregion

    #region 充值记录查询
    public DataTable GetAddMoneyPayFeeList(string strFtablename)
    {
        string strSQL = "exec SP_PostData_wxSCHOOL_Mealcard_list ?";
        // Returns the meal-card record list for one student ID.
        return du.GetData("SP_PostData_wxSCHOOL_Mealcard_list", strSQL, strFtablename).Tables["SP_PostData_wxSCHOOL_Mealcard_list"];
    }
    #endregion

    #region 美团通
    /// <summary>
    /// 获取学生身份证号
    /// </summary>
    /// <param name="iTableField">取的ID</param>
    /// <returns></returns>
    public string GetStuIdCard(int iTableField)
    {
        string strResult = string.Empty;
        // The subquery maps the bill ID to its ITEMBH, and the outer query reads that student's
        // FCARDNO. The result is "" when there is no row.
        string strSql = string.Format("select FCARDNO from dbo.TALVEBEX_CUST_STU where FTABLENAME=(select ITEMBH from dbo.SCHOOL_SKFREE where id=?)", iTableField);
        DataSet ds = du.GetData("TALVEBEX_CUST_STU", strSql, iTableField);
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            strResult = ds.Tables[0].Rows[0]["FCARDNO"].ToString();
        }
        else
        {
            strResult = "";
        }
        return strResult;
    }
    #endregion
    #region 电子签名
    /// <summary>
    /// 判断是否已有电子签名
    /// </summary>
    /// <param name="strStuID"></param>
    /// <param name="iType">1学生2家长</param>
    /// <returns></returns>
    public bool IsEsignature(string strStuID, int iType)
    {
        bool Result = false;
        // Id is aliased Num and sorted newest first, so the check is whether the latest signature
        // of that type has an Id above zero.
        string strSql = "SELECT Id AS Num FROM w_esignature where StuID =? AND EsType=? order by CreateTime desc";
        DataSet ds = du.GetData("w_esignature", strSql, strStuID, iType);
        if (ds != null && ds.Tables[0].Rows.Count > 0 && Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]) > 0)
        {
            Result = true;
        }
        return Result;
    }
    public bool IsEsignature(string strStuID)
    {
        bool Result = false;
        string strSql = "SELECT COUNT(id) AS Num FROM w_esignature where StuID =? AND EsType in (2,3)";
        DataSet ds = du.GetData("w_esignature", strSql, strStuID);
        // The count must be exactly 2 across types 2 and 3. One row of each gives true, but a
        // third row gives 3 and false, as does a single row.
        if (ds != null && ds.Tables[0].Rows.Count > 0 && Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]) == 2)
        {
            Result = true;
        }
        return Result;
    }
    /// <summary>
    /// 保存电子签名
    /// </summary>
    /// <param name="strStuID"></param>
    /// <param name="iType"></param>
    /// <param name="strPath"></param>
    /// <returns></returns>
    public int SaveEsignature(string strStuID, int iType, string strPath, DateTime dt)
    {
        // The caller supplies CreateTime, which the ordering in IsEsignature sorts on.
        string strInsSQL = "insert into w_esignature (StuID,EsType,PicUrl,CreateTime) values(?, ?, ?, ?)";
        return du.ExecSQL(strInsSQL, new object[] { strStuID, iType, strPath, dt });
    }
    #endregion

    #region 大四学生清考查询

    /// <summary>
    /// 下拉框查询
    /// </summary>
    /// <returns></returns>
    public DataSet GetSelList()
    {
        string strSQL = "SELECT COLUMNALIAS  FROM VIEW_BS_WXQUERY_LEAD order by COLUMNALIAS desc";
        // The result table is labelled TALVEBEX_CUST_STU although the rows come from
        // VIEW_BS_WXQUERY_LEAD. Callers should look the table up by that label or by index 0.
        return du.GetData("TALVEBEX_CUST_STU", strSQL);
    }
    /// <summary>
    /// 清考查询
    /// </summary>
    /// <param name="strTel"></param>
    /// <param name="strSel"></param>
    /// <returns></returns>
    public DataTable GetLeaderQuery(string strTel, string strSel)
    {
        string strSQL = "exec BYSCHOOL_SCHOOL_SDZXXXCLASS_LEAD ?,?";
        // The phone number and the chosen option go to the procedure in that order.
        return du.GetData("BYSCHOOL_SCHOOL_SDZXXXCLASS_LEAD", strSQL, strTel, strSel).Tables["BYSCHOOL_SCHOOL_SDZXXXCLASS_LEAD"];
    }
    #endregion
    #region 大学财务账单查询

    public DataSet GetTermSelList()
    {
        // group by lists each MARKETID once, highest first.
        string strSQL = "select MARKETID from SCHOOL_SKFREE  group by MARKETID order by MARKETID desc";
        return du.GetData("SCHOOL_SKFREE", strSQL);
    }

    /// <summary>
    /// 下拉框查询
    /// </summary>
    /// <returns></returns>
    public DataSet GetChargeSelList()
    {
        // Returns both the alias shown to the user and its QUERYFLAG.
        string strSQL = "select COLUMNALIAS,QUERYFLAG from VIEW_BS_WXQUERY_CW";
        return du.GetData("VIEW_BS_WXQUERY_CW", strSQL);
    }

    /// <summary>
    /// 财务账单查询
    /// </summary>
    /// <param name="strSel"></param>
    /// <param name="strTerm"></param>
    /// <returns></returns>
    public DataTable GetFinanceQuery(string strSel, string strTerm)
    {
        // Only the second and last procedure arguments vary. Every other position is passed as a
        // fixed 0 or empty string.
        string strSQL = "exec BYSCHOOL_SCHOOL_SDZXXXCLASS 0,?,0,0,'','','','','','','',?";
        return du.GetData("BYSCHOOL_SCHOOL_SDZXXXCLASS", strSQL, strSel, strTerm).Tables["BYSCHOOL_SCHOOL_SDZXXXCLASS"];
    }

    #endregion

    #region 获取饭店余额数据
    public DataSet GetHotelFeeList(string strStuId, string strType)
    {
        string strSql = "exec SP_PostData_wxSCHOOL_PLANselect ?,?";
        // Calls the same procedure as GetPayableData but returns the whole DataSet instead of one
        // table.
        return du.GetData("SP_PostData_wxSCHOOL_PLANselect", strSql, strStuId, strType);
    }
    #endregion

    #region 维护学生信息或修改学生信息时，重新计算”应交费方式表中“字段语句改写

    /// <summary>
    /// 更新个人信息表
    /// </summary>
    /// <param name="strZcID"></param>
    /// <param name="fFREEITEM9"></param>
    /// <returns></returns>
    public Tuple<int, string> Pub_UpdatePayable(string strZcID, string fFREEITEM9)
    {
        int iState = 0;
        string strMsg = string.Empty;
        try
        {
            string strSql = "update TALVEBEX_CUST_STU set FFREEITEM9=? where ftablename=?";
            // The procedure runs only when ExecSQL reports a positive count. An unknown student ID
            // therefore skips the refresh. Only ex.Message is logged here.
            if (du.ExecSQL(strSql, fFREEITEM9, strZcID) > 0)
            {
                du.ExecProc("SP_PostData_wxSCHOOL_PLANxqcheck", strZcID);
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex.Message);
        }
        return new Tuple<int, string>(iState, strMsg);
    }
    #endregion

    #region 应交费方式表
    /// <summary>
    /// 加载交费表
    /// </summary>
    /// <param name="strStuId">学生ID</param>
    /// <param name="strPayWay">交费方式</param>
    /// <returns></returns>
    public DataTable GetPayableData(string strStuId, string strPayWay)
    {
        // Returns the plan rows for a student and pay method as one table.
        string strSql = "exec SP_PostData_wxSCHOOL_PLANselect ?,?";
        return du.GetData("SP_PostData_wxSCHOOL_PLANselect", strSql, strStuId, strPayWay).Tables["SP_PostData_wxSCHOOL_PLANselect"];
    }
    /// <summary>
    /// 1给b插入一条数据（学校）
    /// 2查看是否存在需要付款信息（学校）
    /// </summary>
    /// <param name="strZcID"></param>
    /// <param name="strTerm"></param>
    /// <param name="strFeeNames"></param>
    /// <param name="strFeeMoneys"></param>
    /// <param name="iCheck"></param>
    /// <param name="strGiveRemark">备注</param>
    /// <param name="strByCarAndPayWay"></param>
    /// <returns></returns>
    public DataTable AddPayable(string strZcID, string strTerm, string strFeeNames, string strFeeMoneys, int iCheck, string strGiveRemark, string strByCarAndPayWay)
    {
        string strSQL = "exec SP_PostData_wxSCHOOL_PLANautofaceSY ?,?,?,?,?,?,?";
        // Takes the fee names and amounts as single strings, in the form the procedure expects.
        // iCheck chooses between the two actions the summary lists.
        return du.GetData("SP_PostData_wxSCHOOL_PLANautofaceSY", strSQL, strZcID, strTerm, strFeeNames, strFeeMoneys, iCheck, strGiveRemark, strByCarAndPayWay).Tables["SP_PostData_wxSCHOOL_PLANautofaceSY"];
    }

    /// <summary>
    /// 维护学生信息、修改学生信息更新应交费方式表的内容 ok
    /// </summary>
    /// <param name="strZcID"></param>
    /// <param name="oRGNUM"></param>
    /// <param name="fFREEITEM11"></param>
    /// <param name="fFREEITEM21"></param>
    /// <param name="fFREEITEM31"></param>
    /// <param name="fFREEITEM10"></param>
    /// <returns></returns>
    public Tuple<int, string> UpdatePayable(string strZcID, string oRGNUM, string fFREEITEM11, string fFREEITEM21, string fFREEITEM31, string fFREEITEM10)
    {
        int iState = 0;
        string strMsg = string.Empty;
        try
        {
            string strSql = "update TALVEBEX_CUST_STU set ORGNUM=?,FFREEITEM11=?,FFREEITEM21=?,FFREEITEM31=?,FFREEITEM10=? where ftablename=?";
            // If the update reports no changed row, the procedure is not run and the tuple stays
            // (0, "").
            if (du.ExecSQL(strSql, oRGNUM, fFREEITEM11, fFREEITEM21, fFREEITEM31, fFREEITEM10, strZcID) > 0)
            {
                //触发存储过程，刷新应收费用"ORGNUM"为''时，没影响到
                string strSQL = "exec SP_PostData_wxSCHOOL_PLANxqcheck ?";
                // The procedure is run through GetData so that its Reture_State and messageerr row
                // can be read back.
                DataSet ds = du.GetData("SP_PostData_wxSCHOOL_PLANxqcheck", strSQL, strZcID);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    iState = Convert.ToInt32(ds.Tables[0].Rows[0]["Reture_State"]);//返回参数会和之前多一个
                    strMsg = ds.Tables[0].Rows[0]["messageerr"].ToString();//返回参数会和之前多一个
                }
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, string>(iState, strMsg);
    }

    /// <summary>
    /// 个人信息维护伙食补助更新
    /// </summary>
    /// <param name="strZcID"></param>
    /// <param name="fFREEITEM61"></param>
    /// <returns></returns>
    public Tuple<int, string> UpdatePayable(string strZcID, string fFREEITEM61)
    {
        int iState = 0;
        string strMsg = string.Empty;
        try
        {
            string strSql = "update TALVEBEX_CUST_STU set FFREEITEM61=? where ftablename=?";
            // Follows the same update-then-refresh sequence as the six-field overload, but for
            // FFREEITEM61 alone.
            if (du.ExecSQL(strSql, fFREEITEM61, strZcID) > 0)
            {
                //触发存储过程，刷新应收费用"ORGNUM"为''时，没影响到
                string strSQL = "exec SP_PostData_wxSCHOOL_PLANxqcheck ?";
                DataSet ds = du.GetData("SP_PostData_wxSCHOOL_PLANxqcheck", strSQL, strZcID);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    iState = Convert.ToInt32(ds.Tables[0].Rows[0]["Reture_State"]);//返回参数会和之前多一个
                    strMsg = ds.Tables[0].Rows[0]["messageerr"].ToString();//返回参数会和之前多一个
                }
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, string>(iState, strMsg);
    }

    /// <summary>
    /// 修改和修改学生信息字段时查询
    /// </summary>
    /// <param name="strFtablename"></param>
    /// <returns></returns>
    public DataTable GetPayableList(string strFtablename)
    {
        // Returns the plan list for one student ID as a single table.
        string strSQL = "exec sp_byschool_planselect_list ?";
        return du.GetData("sp_byschool_planselect_list", strSQL, strFtablename).Tables["sp_byschool_planselect_list"];
    }

    public Tuple<int, string> IsAddPayable(string strStuId)
    {
        int iState = 0;
        string strMsg = string.Empty;
        try
        {
            // Reads the procedure's Reture_State and messageerr from the first row. Failures are
            // logged and give (0, "").
            string strSQL = "exec SP_PostData_wxSCHOOL_PLANselcheck ?";
            DataSet ds = du.GetData("SP_PostData_wxSCHOOL_PLANselcheck", strSQL, strStuId);
            DataTable dt = ds.Tables["SP_PostData_wxSCHOOL_PLANselcheck"];
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                iState = Convert.ToInt32(ds.Tables[0].Rows[0]["Reture_State"]);//返回参数会和之前多一个
                strMsg = ds.Tables[0].Rows[0]["messageerr"].ToString();//返回参数会和之前多一个
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, string>(iState, strMsg);
    }
    #endregion

    #region 增加合并Openid

    /// <summary>
    /// 判断是否已绑定该学生
    /// </summary>
    /// <param name="strStuID"></param>
    /// <param name="strOpenID"></param>
    /// <returns></returns>
    public bool IsUsers(string strStuID, string strOpenID)
    {
        bool Result = false;
        // Wrapping both the ID and user_ids in commas makes a match whole-item only. With user_ids
        // "12,345", ID 34 searches ",34," in ",12,345," and fails, while 345 succeeds.
        string strSql = "select COUNT(0) AS Num from w_user where  open_id=? and CHARINDEX(','+ ? +','  ,  ','+user_ids+',') > 0";
        DataSet ds = du.GetData("w_user", strSql, strOpenID, strStuID);
        if (ds != null && ds.Tables[0].Rows.Count > 0 && Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]) > 0)
        {
            Result = true;
        }
        return Result;
    }
    /// <summary>
    /// 合并添加关系
    /// </summary>
    /// <param name="strStuID"></param>
    /// <param name="strOpenID"></param>
    /// <returns></returns>
    public int SaveUsers(string strStuID, string strOpenID)
    {
        // Appends the ID without testing membership, so IsUsers is the check for duplicates in
        // this class. It also makes the appended student the current user_id.
        string strUpdSQL = "update w_user set user_id=?,user_ids=user_ids+','+? where open_id=?";

        return du.ExecSQL(strUpdSQL, new object[] { strStuID, strStuID, strOpenID });
    }


    /// <summary>
    /// 选择切换学生
    /// </summary>
    /// <param name="strStuID"></param>
    /// <param name="strOpenID"></param>
    /// <returns></returns>
    public int UpdateStu(string strStuID, string strOpenID)
    {
        string strUpdSQL = "update w_user set user_id=? where open_id=?";
        // Changes only the current student and leaves the user_ids list as it is.
        return du.ExecSQL(strUpdSQL, new object[] { strStuID, strOpenID });
    }
    /// <summary>
    /// 移除关系
    /// </summary>
    /// <param name="strStuID"></param>
    /// <param name="strOpenID"></param>
    /// <returns></returns>
    public int DelStu(string strStuID, string strOpenID, int iType)
    {
        // Commas on both sides make the removal whole-item, for the same reason as in IsUsers.
        string strFlag = "," + strStuID + ",";

        // Example: user_ids "3,5,7" without 5 becomes ",3,5,7,", then ",3,7,", then "3,7" after
        // trim. user_id is not changed, so it can still name the removed student.
        string strUpdSQL = "update w_user set user_ids = trim(',' from replace(','+user_ids+',',?, ',')) where open_id = ?";
        return du.ExecSQL(strUpdSQL, new object[] { strFlag, strOpenID });

    }
    #endregion

    #region 快速交费
    /// <summary>
    /// 获取快速交费状态
    /// </summary>
    /// <param name="par">学生ID</param>
    /// <returns></returns>
    public string GetFastPayState(string par)
    {
        string strResult = string.Empty;
        // The value is passed only through the ? marker, since the format string has no
        // placeholder.
        string strSql = string.Format("SELECT FDELETE FROM TALVEBEX_CUST_STU where FTABLENAME =?", par);
        DataSet ds = du.GetData("TALVEBEX_CUST_STU", strSql, par);
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            // Returns FDELETE as text, or an empty string when the student has no row.
            strResult = Convert.ToString(ds.Tables[0].Rows[0]["FDELETE"]);
        }
        return strResult;
    }
    /// <summary>
    /// 交费记录
    /// </summary>
    /// <returns></returns>
    public DataTable GetPayInfoList(string strStuId)
    {
        // Only records created by '网络' are listed. FSTATE is '交易成功' when FCHECKERID is null or
        // empty and '失败' otherwise.
        string strSQL = @"select FMEMO,MARKETBH 流水号,FDATE 交易时间,FDEBITTOTAL 交易金额,ITEMMC 学生姓名,CASE WHEN ISNULL(FCHECKERID,'')='' THEN '交易成功' else '失败' end FSTATE from SCHOOL_SKFREE 
where ITEMBH=? and CREATE_BY='网络' order by 交易时间 DESC ";
        return du.GetData("tb", strSQL, strStuId).Tables["tb"];
    }
    /// <summary>
    /// 获取成功收费记录
    /// </summary>
    /// <returns></returns>
    public DataTable GetPayInfo(string strOrderId)
    {
        // Uses the same columns and state rule as GetPayInfoList, filtered by one MARKETBH.
        string strSQL = @"select FMEMO,MARKETBH 流水号,FDATE 交易时间,FDEBITTOTAL 交易金额,ITEMMC 学生姓名,CASE WHEN ISNULL(FCHECKERID,'')='' THEN '交易成功' else '失败' end FSTATE from SCHOOL_SKFREE 
where MARKETBH=? and CREATE_BY='网络'";
        return du.GetData("tb", strSQL, strOrderId).Tables["tb"];
    }
    /// <summary>
    /// 检查订单是否成功
    /// </summary>
    /// <param name="strOrderId"></param>
    /// <returns></returns>
    public bool IsPayOk(string strOrderId)
    {
        bool Result = false;
        string strSQL = @"select FMEMO,MARKETBH 流水号,FDATE 交易时间,FDEBITTOTAL 交易金额,ITEMMC 学生姓名,CASE WHEN ISNULL(FCHECKERID,'')='' THEN '交易成功' else '失败' end FSTATE from SCHOOL_SKFREE 
where MARKETBH=? and CREATE_BY='网络'";
        DataSet ds = du.GetData("tb", strSQL, strOrderId);
        // Only the first returned row is tested, and success means its derived FSTATE equals the
        // '交易成功' literal. No row gives false.
        if (ds != null && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0]["FSTATE"].ToString() == "交易成功")
        {
            Result = true;
        }
        return Result;
    }

    #endregion

    #region 删除无用注册号数据
    /// <summary>
    /// 删除无用注册号数据
    /// </summary>
    /// <returns></returns>
    public int DelPreRegStuData()
    {
        int iResult = 0;
        string strSql = "exec bs_sp_delPreRegStuData";
        DataTable dt_Count = du.GetData("bs_sp_delPreRegStuData", strSql).Tables["bs_sp_delPreRegStuData"];
        int count = dt_Count.Rows.Count;
        try
        {
            // Each row overwrites the result, so the last dataState wins. No rows leaves 0, and
            // the query outside the try block propagates its failures.
            for (int i = 0; i < count; i++)
            {
                iResult = Convert.ToInt32(dt_Count.Rows[i]["dataState"]);
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return iResult;
    }
    #endregion
    #region 全部缴费一次性缴费
    /// <summary>
    /// 全部缴费一次性缴费
    /// </summary>
    /// <param name="strStuID"></param>
    /// <returns></returns>

    public int UpdatePayAllState(string strStuID)
    {
        string strUpdSQL = string.Empty; //1选择未设置，0选择不打开了

        // Toggles the flag. Any current value containing "1" is set to '0', and everything else,
        // including "" for an unknown student, is set to '1'.
        if (GetFastPayState(strStuID).Contains("1"))
        {
            // The <> test on the trimmed value means a row already holding the target touches
            // nothing, so the count is 0. For example, " 0" is trimmed to "0" and skipped.
            strUpdSQL = "update k set FDELETE='0' from TALVEBEX_CUST_STU k where ftablename=? and rtrim(ltrim(FDELETE))<>'0'";
        }
        else
        {
            strUpdSQL = "update k set FDELETE='1' from TALVEBEX_CUST_STU k where ftablename=? and rtrim(ltrim(FDELETE))<>'1'";
        }
        return du.ExecSQL(strUpdSQL, new object[] { strStuID });
    }

    #endregion

    #region 退费查询
    /// <summary>
    /// 退费查询
    /// </summary>
    /// <param name="strOrderId"></param>
    /// <returns></returns>
    public DataTable GetRefundFeeList(string strOrderId)
    {
        // The argument is matched against MM_发票号码 for the '网络' operator. The two note columns are
        // joined with a space, and isnull keeps a missing note from blanking the whole MM_备注.
        string strSQL = @"select MM_注册号,MM_学生姓名,MM_性别,MM_发生时间 as MM_发生日期,MM_期间,MM_项目名称,MM_代收费退费金额,MM_学杂费退费金额
,MM_退费金额 ,isnull(MM_其他说明,'')+' '+isnull(MM_票面备注,'') MM_备注, MM_身份证号码, MM_学生状态,MM_分班班级
,MM_结算方式 as MM_退费方式, MM_发票号码, MM_操作员
,MM_操作时间,MM_单据号
, SK_FSTUFFMC   as 分级1, MM_学习层次 as 分级2, MM_所在院系 as 分级3, SK_RELATIONMC  as  分级4  --  MM_分级收费标准  MM_入学年级
 from V_SCHOOL_ENTRYSKMX  where MM_操作员='网络' AND MM_发票号码=?";
        return du.GetData("tb", strSQL, strOrderId).Tables["tb"];
    }

    /// <summary>
    /// 生成退费单
    /// </summary>
    /// <param name="strZcID"></param>
    /// <param name="strFeeID"></param>
    /// <param name="strOrderId"></param>
    /// <param name="strWxOrderId"></param>
    /// <returns></returns>
    public DataTable AddRefundFee(string strZcID, string strFeeID, string strOrderId, string strWxOrderId)
    {
        string strSQL = "exec Proc_CreateRefund  ?,?,?,?";
        // The name includes a trailing space, and the Tables lookup uses the identical string.
        // Changing only one of them would make the lookup return null.
        return du.GetData("Proc_CreateRefund ", strSQL, strZcID, strFeeID, strOrderId, strWxOrderId).Tables["Proc_CreateRefund "];
    }
    /// <summary>
    ///修改信息
    /// </summary>
    /// <param name="iOederCheck">审核与否选择</param>
    /// <param name="strOrderInfoId">退费单据</param>
    /// <returns></returns>
    public Tuple<int, string> SBUpdateRefundFee(int iOederCheck, string strOrderInfoId)
    {
        int iState = 0;
        string strMsg = string.Empty;
        try
        {
            string strSQL = "exec Refund_Add_Sys ?,?";
            DataSet ds = du.GetData("Refund_Add_Sys", strSQL, iOederCheck, strOrderInfoId);
            DataTable dt = ds.Tables["Refund_Add_Sys"];
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                // FESSAGE supplies the state and ItemAmount the message text, both read from the
                // first row. Failures are logged and give (0, "").
                iState = Convert.ToInt32(ds.Tables[0].Rows[0]["FESSAGE"]);//返回参数会和之前多一个
                strMsg = ds.Tables[0].Rows[0]["ItemAmount"].ToString();//返回参数会和之前多一个
            }
        }
        catch (Exception ex)
        {
            CCLog.Error(ex);
        }
        return new Tuple<int, string>(iState, strMsg);
    }
    #endregion

    #region 微信查询订单

    /// <summary>
    /// 保存查询时间
    /// </summary>
    /// <param name="strOrderId"></param>
    /// <param name="iType"></param>
    /// <returns></returns>
    public int SavePayOrderTime(string strOrderId, int iType)
    {
        int Result = 0;
        DateTime dtNow = DateTime.Now;
        // Type 1 increments queryNum on the existing row and affects nothing if the order has no
        // row. Any other type inserts a new row with queryNum 1.
        if (iType == 1)
        {
            string strUpdSQL = "update w_order_pay_query set queryNum=queryNum+1 where orderId=?";
            Result = du.ExecSQL(strUpdSQL, new object[] { strOrderId });
        }
        else
        {
            string strInsSQL = "insert into w_order_pay_query (orderId,createTime,queryNum) values(?, ?, ?)";
            Result = du.ExecSQL(strInsSQL, new object[] { strOrderId, dtNow, 1 });
        }
        return Result;


    }

    /// <summary>
    /// 获取未处理的销售单
    /// </summary>
    /// <returns></returns>
    public DataTable GetPayOrderList()
    {
        // Returns the serial number and date of each row in the view, with no filter.
        string strSQL = "SELECT 交易流水号,交易日期 FROM VIEW_BS_BANKSKQUERY";
        return du.GetData("tb", strSQL).Tables["tb"];
    }
    #endregion

    /// <summary>
    /// 保存考勤
    /// </summary>
    /// <param name="stuId"></param>
    /// <returns></returns>
    public int SaveStuDaka(string stuId, string teacher, int iType, string beginTime, string endTime, string remarks)
    {
        DateTime dt = DateTime.Now;
        string strInsSQL = "insert into STUDENT_Attendance (StudentNo,AttendanceDate,IsAttendance,IsType,StartDate,EndDate,LeaveStatus,Creator,CreateDate,Editor,EditDate,Remark) values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
        // One DateTime.Now stamps AttendanceDate, CreateDate and EditDate, and the teacher is both
        // Creator and Editor. Start and end times go in as given strings.
        return du.ExecSQL(strInsSQL, new object[] { stuId, dt, (int)AttendanceEnum.WxDaka, iType, beginTime, endTime, (int)LeaveEnum.WX, teacher, dt, teacher, dt, remarks });
    }
    /// <summary>
    /// 获取考勤
    /// </summary>
    /// <param name="strStuId"></param>
    /// <returns></returns>
    public DataTable GetStuDakaData(string strStuId, int page, int pageSize)
    {
        // The inner join drops attendance rows whose StudentNo has no TALVEBEX_CUST_STU record.
        // The rows come back newest AttendanceDate first.
        string strSQL = @"SELECT TALVEBEX_CUST_STU.MC, STUDENT_Attendance.StartDate, STUDENT_Attendance.EndDate, STUDENT_Attendance.AttendanceDate, STUDENT_Attendance.IsType, 
                      STUDENT_Attendance.Remark, STUDENT_Attendance.LeaveStatus, STUDENT_Attendance.Creator, STUDENT_Attendance.ID
                      FROM STUDENT_Attendance INNER JOIN
                      TALVEBEX_CUST_STU ON STUDENT_Attendance.StudentNo = TALVEBEX_CUST_STU.FTABLENAME where (STUDENT_Attendance.StudentNo = ?) 
                      order by AttendanceDate desc  
                      ";
        return du.GetData("STUDENT_Attendance", strSQL, strStuId).Tables["STUDENT_Attendance"];
    }
    /// <summary>
    /// 按比例分账
    /// </summary>
    /// <param name="strOrderCode"></param>
    /// <param name="strSettleAmt"></param>
    /// <returns></returns>
    public int SaveProrate(string strOrderCode, string strSettleAmt)
    {
        DateTime dt = DateTime.Now;
        // The settled amount is stored as the given string, with CreateDate taken from the
        // application clock.
        string strInsSQL = "insert into Prorate (OrderCode,StuPayFee,CreateDate) values(?,?,?)";
        return du.ExecSQL(strInsSQL, new object[] { strOrderCode, strSettleAmt, dt });
    }
    /// <summary>
    /// 按比例分账记录
    /// </summary>
    /// <param name="strOrderCode"></param>
    /// <param name="strGallevio_id"></param>
    /// <param name="strDiv_amt"></param>
    /// <param name="strItemName"></param>
    /// <param name="strItemType"></param>
    /// <returns></returns>
    public int SaveProrateRecord(string strOrderCode, string strGallevio_id, string strDiv_amt, string strSchoolRate,
        string strByRate, string strPartnerRate, string strItemName, string strItemType)
    {
        decimal d_ByRate = Convert.ToDecimal(strByRate);
        // Each fee is the amount times its rate, rounded to 2 places with decimal.Round's default
        // banker's rounding. For example, 100.00 at 0.006 gives 0.60, and 0.125 would round to
        // 0.12. A non-numeric input throws before anything is inserted.
        string strByFee = decimal.Round(Convert.ToDecimal(strDiv_amt) * d_ByRate, 2).ToString("0.00");
        decimal d_SchoolRate = Convert.ToDecimal(strSchoolRate);
        string strSchFee = decimal.Round(Convert.ToDecimal(strDiv_amt) * d_SchoolRate, 2).ToString("0.00");
        // The school's charge is rounded on its own, so the school fee plus the charge can be off
        // by 0.01 from the amount. For example, 0.05 at 0.5 gives 0.02 and 0.02.
        string strSchChargeFee = decimal.Round(Convert.ToDecimal(strDiv_amt) * (1 - d_SchoolRate), 2).ToString("0.00");
        decimal d_PartnerRate = Convert.ToDecimal(strPartnerRate);
        string strPartnerFee = decimal.Round(Convert.ToDecimal(strDiv_amt) * d_PartnerRate, 2).ToString("0.00");
        DateTime dt = DateTime.Now;
        string strInsSQL = "insert into ProrateRecord (OrderCode,AccountCode,AccountAmount,SchServiceFee,ByServiceFee,PartnerServiceFee,SchRate,ByRate,PartnerRate,ItemName,ItemType,SchChargeFee) values(?,?,?,?,?,?,?,?,?,?,?,?)";
        return du.ExecSQL(strInsSQL, new object[] { strOrderCode, strGallevio_id, strDiv_amt, strSchFee, strByFee, strPartnerFee, strSchoolRate, strByRate, strPartnerRate, strItemName, strItemType, strSchChargeFee });
    }

    /// <summary>
    /// 按比例分账获取信息，md表的值
    /// </summary>
    /// <param name="strOrder"></param>
    /// <param name="strPartnerCode"></param>
    /// <returns></returns>
    public DataSet GetProrateConfig(string strOrder, string strPartnerCode)
    {
        // Joins the bill with that MARKETBH to its entry lines and each line's item name to
        // GD_DICT. It keeps only dictionary rows in the fixed LB group whose BH equals the partner
        // code, returning FMONEY1 to FMONEY3 per item.
        string strSQL = @"SELECT   dbo.SCHOOL_SKFREEENTRY.ITEMMC AS ItemName, dbo.GD_DICT.FMONEY1, dbo.GD_DICT.FMONEY2, 
                dbo.GD_DICT.FMONEY3, dbo.SCHOOL_SKFREEENTRY.FTYPE
FROM      dbo.SCHOOL_SKFREE INNER JOIN
                dbo.SCHOOL_SKFREEENTRY ON dbo.SCHOOL_SKFREE.ID = dbo.SCHOOL_SKFREEENTRY.PARID INNER JOIN
                dbo.GD_DICT ON dbo.SCHOOL_SKFREEENTRY.ITEMMC = dbo.GD_DICT.MC
WHERE(dbo.SCHOOL_SKFREE.MARKETBH = ?) AND(dbo.GD_DICT.LB = '银行分账ID') AND
                (dbo.GD_DICT.BH = ?)";
        return du.GetData("table", strSQL, strOrder, strPartnerCode);
    }
    /// <summary>
    /// 判断是否可以上传
    /// </summary>
    /// <param name="strStuID"></param>
    /// <returns></returns>
    public int UploadLimit(string strStuID, int iType)
    {
        int Result = 0;
        // Counts only the rows of that type that have a non-empty PicUrl, and returns 0 when no
        // row matches.
        string strSql = "SELECT COUNT(Id) AS Num FROM w_esignature where StuID =? AND EsType=? AND isnull(PicUrl,'') !=''";
        DataSet ds = du.GetData("w_esignature", strSql, strStuID, iType);
        if (ds != null && ds.Tables[0].Rows.Count > 0)
        {
            Result = Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]);
        }
        return Result;
    }

    /// <summary>
    /// 模板消息数据保存
    /// </summary>
    /// <param name="strStuId"></param>
    /// <param name="strOpenId"></param>
    /// <param name="strFeeType"></param>
    /// <param name="strSettleAmt"></param>
    /// <param name="strRemark"></param>
    /// <returns></returns>
    public int SaveSendData(string strStuId, string strOpenId, string strFeeType, string strSettleAmt, string strRemark)
    {
        DateTime dtNow = DateTime.Now;
        string strInsSQL = @"insert into w_send_arrears ([StuId]
      ,[OpenId]
      ,[SendType]
      ,[Title]
      ,[ItemName]
      ,[Amount]
      ,[Remark]
      ,[SendNum]
      ,[States]
      ,[SendDate]
      ,[CreateDate]
      ,[Operator]) values(?,?,?,?,?,?,?,?,?,?,?,?)";
        // SendNum starts at 1 and States at the Wait value, and SendDate and CreateDate share one
        // timestamp. The title and operator are fixed literals.
        return du.ExecSQL(strInsSQL, new object[] { strStuId, strOpenId, (int)TplMsgEnum.TplFees, "缴费成功通知", strFeeType, strSettleAmt, strRemark, 1, (int)TplMsgStateEnum.Wait, dtNow, dtNow, "移动缴费" });
    }
}
