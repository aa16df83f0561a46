/*
 * Checks a user name and password against the KL_BBS_UserInfo table and reports the outcome as a
 * text message. Callers set UserName, Pwd and SqlConn through the properties, call ValidateNow,
 * then read Result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;	
namespace Login
{
    public class ValidateLogin
    {
        private string sUserName;
        private string sPwd;
        private SqlConnection sSqlConn;
        private string sResult;

        /// <summary>
        /// Encodes as UTF-16 little-endian, two bytes per char, so "ab" yields 4 bytes.
        /// </summary>
        public static byte [] ConvertStringToByteArray(string s)
        {
            return Encoding.Unicode.GetBytes(s);
        }

        public  void ValidateNow()
        {
            // If either value is null, no query runs and Result gets the prompt to enter both;
            // empty strings still reach the query.
            if(sUserName!=null&&sPwd!=null)
            {
                try
                {
                    SqlDataAdapter dbAdp=new SqlDataAdapter("select * from KL_BBS_UserInfo where UserName=@UserName",sSqlConn);
                    dbAdp.SelectCommand.Parameters.AddWithValue("@UserName",sUserName);
                    DataSet dst=new DataSet();
                    // Fill opens the connection itself when it is closed and closes it again
                    // afterwards.
                    dbAdp.Fill(dst,"UserInfo");
                    // Zero rows means an unknown name, and more than one row gets the
                    // contact-administrator message. Exactly one row compares its Pwd column, as a
                    // string, with sPwd by exact, case-sensitive equality.
                    if(0==dst.Tables["userInfo"].Rows.Count)
                        //Name error
                        sResult="不存在用户名:"+sUserName;
                    else if(1!=dst.Tables["userInfo"].Rows.Count)
                        //database exception
                        sResult="请联系管理员！";
                    else
                    {
                        //validate the password
                        if(sPwd==dst.Tables["userInfo"].Rows[0]["Pwd"].ToString())
                            sResult="欢迎"+sUserName+"光临！";
                        else
                            //Pwd error!!!
                            sResult="用户名和密码不符！";
                    }
                }
                catch(SqlException sex)
                {
                    // SQL errors do not propagate; their full exception text becomes Result.
                    sResult=sex.ToString();
                }
            }
            else
                sResult="请输入用户名和密码！";
        }
		#region constructor

		public ValidateLogin()
		{
			sUserName=null;
			sPwd=null;
			sSqlConn=null;
			sResult=null;
        }
		#endregion

		#region property
        public string UserName
        {
            get
            {
                return sUserName;
            }
            set
            {
                sUserName=value;
            }
        }
        public string Pwd
        {
            get
            {
                return sPwd;
            }
            set
            {
                sPwd=value;
            }
        }
        public SqlConnection SqlConn
        {
            get
            {
                return sSqlConn;
            }
            set
            {
                sSqlConn=value;
            }
        }
        /// <summary>
        /// Each ValidateNow call that returns normally overwrites this value.
        /// </summary>
        public string Result
        {
            get
            {
                return sResult;
            }
            set
            {
                sResult=value;
            }
        }
		#endregion
	}
}
