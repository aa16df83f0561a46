/*
 * Emits the side menu as an inline script block. Page_Load sets Conn from the session, and
 * BoardList must run after it. BoardList reads board types with BoardAlive = 1 that have at least
 * one board. For each type it queries that type's live boards and writes an outlookbar.addtitle
 * call, followed by one outlookbar.additem call per board. Text from the database passes through
 * JsString first.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
namespace BBSv1
{
	/// <summary>
	/// Menu 的摘要说明。
	/// </summary>
	public class Menu : System.Web.UI.Page
	{
		/*--------------------------------------------
		 *1.连接数据库
		---------------------------------------------*/
		protected DbConn.myConn oConn = new DbConn.myConn();
		public System.Data.SqlClient.SqlConnection Conn;
		private void Page_Load(object sender, System.EventArgs e)
		{
			//连接数据库,
			Conn=oConn.GetConn(Session["ConnDes"].ToString());
		}
		/// <summary>
		/// Escapes text for a single- or double-quoted script string. Backslashes are doubled first
		/// so that the backslashes added later are not doubled again. Angle brackets become \x3c
		/// and \x3e so the text cannot end the script block; for example, It's becomes It\'s.
		/// </summary>
		private static string JsString(object value)
		{
			string s=Convert.ToString(value);
			return s.Replace("\\","\\\\").Replace("'","\\'").Replace("\"","\\\"").Replace("\r","\\r").Replace("\n","\\n").Replace("<","\\x3c").Replace(">","\\x3e");
		}
		public void BoardList()
		{
			string SelectStr;
			SqlDataAdapter myAdp;
			DataSet myDs;
			//输出
			SelectStr="SELECT KL_BBS_BoardType.ID, KL_BBS_BoardType.BoardType, "
				+"       KL_BBS_BoardType.RegDate FROM KL_BBS_BoardType INNER JOIN "
				+"       KL_BBS_Board ON KL_BBS_BoardType.ID = KL_BBS_Board.BoardType "
				+"WHERE (KL_BBS_BoardType.BoardAlive = 1) GROUP BY KL_BBS_BoardType.ID, KL_BBS_BoardType.BoardType, "
				+"       KL_BBS_BoardType.RegDate";
			myAdp=new SqlDataAdapter (SelectStr,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"BoardList");
			//如果有记录
			if(myDs.Tables[0].Rows.Count!=0)
			{
				Response.Write("<SCRIPT LANGUAGE=javascript>\n");
				Response.Write("<!--\n");
				Response.Write("var t;\n");
				// Runs one query per type. A type whose boards are all not live gets no title at
				// all.
				for(int i=0;i<myDs.Tables[0].Rows.Count;i++)
				{
					//每个Board开始
					SelectStr="SELECT KL_BBS_Board.* FROM KL_BBS_Board WHERE (BoardType =@BoardType) and BoardLive=1";					
					SqlDataAdapter myAdp1=new SqlDataAdapter (SelectStr,Conn);                
					myAdp1.SelectCommand.Parameters.Add("@BoardType",myDs.Tables[0].Rows[i]["ID"]);
					DataSet myDs1=new DataSet ();
					myAdp1.Fill (myDs1,"BoardList");
					
					if(myDs1.Tables[0].Rows.Count!=0)
					{

						Response.Write("t=outlookbar.addtitle('"+JsString(myDs.Tables[0].Rows[i]["BoardType"])+"')\n");
						for(int j=0;j<myDs1.Tables[0].Rows.Count;j++)
						{
							// BoardId is written unquoted as a numeric argument, while the board
							// description goes through JsString.
							Response.Write("outlookbar.additem('"+JsString(myDs1.Tables[0].Rows[j]["BoardExp"])+"',t,"+myDs1.Tables[0].Rows[j]["BoardId"]+")\n");
						}
					}
					
				}
				Response.Write("-->\n");
				Response.Write("</SCRIPT>\n");
			}


		}

		#region Web 窗体设计器生成的代码
		override protected void OnInit(EventArgs e)
		{
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
