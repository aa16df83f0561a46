/*
 * Serves the admin page for forum boards. On every request, Page_Load points Conn at the session's
 * database and calls GetUserPower for the session user. Anyone whose power is not 1 is redirected
 * to the login page with a return address from GetTargetUrl. On the first load it fills the board
 * grid and the two add-form dropdowns. After that, grid events edit, cancel, update, delete, page
 * and sort rows, and Button1 inserts a board; each ends by rebinding through BindDG. Every method
 * shares Conn, so Page_Load must run first, and each command opens and closes that connection
 * itself.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace BBSv1
{
	/// <summary>
	/// ManageForums 的摘要说明。
	/// </summary>
	public class ManageForums : System.Web.UI.Page
	{
		/*--------------------------------------------
		 *1.连接数据库
		---------------------------------------------*/
		protected DbConn.myConn oConn = new DbConn.myConn();
		protected System.Web.UI.WebControls.DataGrid dgBoard;
		protected System.Web.UI.WebControls.Label lMessage;
		protected System.Web.UI.WebControls.DropDownList DropDownList1;
		protected System.Web.UI.WebControls.Label lAddResult;
		protected System.Web.UI.WebControls.DropDownList Add_BoardType;
		protected System.Web.UI.WebControls.DropDownList Add_UserName;
		protected System.Web.UI.WebControls.TextBox tbBoardExp;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Data.SqlClient.SqlConnection Conn;
		/// <summary>
		/// Runs one batch that assigns the user's power to an output parameter, so no result set is
		/// read. A SqlException writes its message to the response and yields 0, which Page_Load
		/// treats as no access.
		/// </summary>
		public int GetUserPower(string UserName)
		{
			int UserPower;
			//定义查询语句，params
			string selectStr = "select @UserPower=UserPower from KL_BBS_UserInfo where UserName=@UserName";
			// When no row matches UserName, the variable would stay null and Convert.ToInt32 could
			// not turn it into a number, so it is forced to 0 here.
			selectStr+= " if @UserPower is null select @UserPower=0";
			SqlCommand myCmd=new SqlCommand(selectStr,Conn);
			myCmd.Parameters.Add("@UserName",SqlDbType.NVarChar,255);
			myCmd.Parameters.Add("@UserPower",SqlDbType.Int,25);
			myCmd.Parameters["@UserPower"].Direction=ParameterDirection.Output;
			myCmd.Parameters["@UserName"].Value=UserName;
			//执行
			myCmd.Connection.Open();
			try
			{
				myCmd.ExecuteNonQuery();
				UserPower=Convert.ToInt32(myCmd.Parameters["@UserPower"].Value);
			}
			catch(SqlException SqlErr)
			{
				Response.Write(SqlErr.Message);
				UserPower=0;
			}
			myCmd.Connection.Close();

			return UserPower;
		}
		/// <summary>
		/// The power check runs on postbacks too, so access is checked again on every click, not
		/// only on first entry.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			//连接数据库,
			Conn=oConn.GetConn(Session["ConnDes"].ToString());
			//要先判断权限，如果没有权限访问直接跳转
			//权限判断
			if(GetUserPower(Session["UserName"].ToString())!=1)
			{
				//跳转连接
				Response.Redirect("/Login.aspx?"+GetTargetUrl());
			}
			else if(!this.Page.IsPostBack)
			{
				// "BoardType" is the default sort column that every rebind in this page uses.
				BindDG("BoardType");
				BindAdd();
			}
			//清理客户端上的测试，实际上是客户端程序未作
			lMessage.Text="";
			lAddResult.Text="";
        
		}
		/// <summary>
		/// Fills the add form's dropdowns with every board type and every user, each sorted by
		/// name. The table name "BoardType" in the second fill only labels a table inside a fresh
		/// DataSet.
		/// </summary>
		public void BindAdd()
		{
			string strSql;
			SqlDataAdapter myAdp;
			DataSet myDs;
			//Add_BoardType
			strSql="select * from KL_BBS_BoardType order by BoardType";
			myAdp=new SqlDataAdapter (strSql,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"BoardType");
			
			Add_BoardType.DataSource=myDs.Tables["BoardType"].DefaultView;
			Add_BoardType.DataBind();
			//Add_UserName
			strSql="select * from KL_BBS_UserInfo order by UserName";
			myAdp=new SqlDataAdapter (strSql,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"BoardType");
			
			Add_UserName.DataSource=myDs.Tables["BoardType"].DefaultView;
			Add_UserName.DataBind();
		}
		/// <summary>
		/// Inner-joins boards to their type and owner, so a board whose type or owner row is
		/// missing is not listed. Only types with a nonzero BoardAlive are kept. The sort argument
		/// must name a result column, such as "BoardType" or a grid SortExpression.
		/// </summary>
		public void BindDG(string sort)
		{
			string strSql;
			SqlDataAdapter myAdp;
			DataSet myDs;
			strSql="SELECT KL_BBS_Board.BoardID, KL_BBS_BoardType.BoardType, "
				+"       KL_BBS_Board.BoardExp, KL_BBS_UserInfo.Id, KL_BBS_UserInfo.UserName, "
				+"       KL_BBS_UserInfo.Email, KL_BBS_UserInfo.Name, KL_BBS_Board.BoardLive "
				+"FROM KL_BBS_Board INNER JOIN "
				+"       KL_BBS_BoardType ON "
				+"       KL_BBS_Board.BoardType = KL_BBS_BoardType.ID INNER JOIN "
				+"       KL_BBS_UserInfo ON KL_BBS_Board.BoardOwn = KL_BBS_UserInfo.Id "
				+"WHERE (KL_BBS_BoardType.BoardAlive <> 0)";
			myAdp=new SqlDataAdapter (strSql,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"BoardType");
			DataView ds=myDs.Tables["BoardType"].DefaultView;
			ds.Sort=sort;
			dgBoard.DataSource=ds;   			     
			dgBoard.DataBind();   
		}
		/// <summary>
		/// Builds the "&amp;TarUrl=" fragment for the login redirect. An existing non-empty TarUrl
		/// is passed through, so chained redirects keep the first target. Otherwise the current
		/// path and query are encoded; for example, /ManageForums.aspx?x=1 becomes
		/// &amp;TarUrl=%2fManageForums.aspx%3fx%3d1.
		/// </summary>
		public string GetTargetUrl()
		{
			string TarUrl;
			if(Request.QueryString["TarUrl"]=="" || Request.QueryString["TarUrl"]==null)
			{
				TarUrl="&TarUrl="+Server.UrlEncode(Request.ServerVariables["Script_Name"]+"?"+Request.ServerVariables["Query_String"]);
			}
			else
			{
				TarUrl="&TarUrl="+Server.UrlEncode(Request.QueryString["TarUrl"]);
			}	
			return TarUrl;
		}
		#region Web 窗体设计器生成的代码
		/// <summary>
		/// Handlers, including Page_Load, are attached before base.OnInit so that they are in place
		/// when the Load event fires.
		/// </summary>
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
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.dgBoard.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgBoard_PageIndexChanged);
			this.dgBoard.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoard_CancelCommand);
			this.dgBoard.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoard_EditCommand);
			this.dgBoard.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgBoard_SortCommand);
			this.dgBoard.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoard_UpdateCommand);
			this.dgBoard.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoard_DeleteCommand);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Marks the row for editing, then copies its type, description and owner into the add
		/// form. Each dropdown clears its current selection and selects the item whose value equals
		/// the row label's text, so item values must match the displayed names.
		/// </summary>
		private void dgBoard_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			dgBoard.EditItemIndex=e.Item.ItemIndex;
			//修改版面类型
			Add_BoardType.Items.FindByValue(Add_BoardType.SelectedItem.Text).Selected=false;
			Add_BoardType.Items.FindByValue(((Label)e.Item.FindControl("Label_BoardType")).Text).Selected=true;
			//修改版面介绍
			tbBoardExp.Text=((Label)e.Item.FindControl("Label_BoardExp")).Text;
			//修改版面管理员
			Add_UserName.Items.FindByValue(Add_UserName.SelectedItem.Text).Selected=false;
			Add_UserName.Items.FindByValue(((Label)e.Item.FindControl("Label_UserName")).Text).Selected=true;
			BindDG("BoardType");
		}

		/// <summary>
		/// An EditItemIndex of -1 leaves edit mode; the rebind redraws the row read-only.
		/// </summary>
		private void dgBoard_CancelCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			dgBoard.EditItemIndex=-1;
			BindDG("BoardType");
		}

		/// <summary>
		/// Reads the edited values from the row's template controls and passes the names as
		/// parameters. The batch resolves the names to IDs before writing. Whether or not the
		/// update fails, edit mode ends and the grid is rebound.
		/// </summary>
		private void dgBoard_UpdateCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			
			string BoardType=((DropDownList)e.Item.FindControl("Edit_BoardType")).SelectedItem.Text;
			string BoardExp=((TextBox)e.Item.FindControl("Edit_BoardExp")).Text;
			string UserName=((DropDownList)e.Item.FindControl("Edit_UserName")).SelectedItem.Text;
			string tempBoardAlive = ((CheckBox)e.Item.FindControl("Edit_BoardAlive")).Checked.ToString();

			int BoardAlive;

			// Maps the checkbox onto the integer BoardLive column: checked gives 1, and unchecked
			// gives 0.
			switch(tempBoardAlive.ToLower())
			{
				case "true": BoardAlive=1;break;
				case "false": BoardAlive=0;break;
				default: BoardAlive=0; break;
			}

			// If a user or type name matches no row, its variable stays unassigned and that column
			// is written as NULL.
			string updateStr="Declare @BoardOwn int "
				+"Declare @iBoardType int "
				+" select @BoardOwn=ID from KL_BBS_UserInfo where UserName=@UserName "
				+"select @iBoardType=ID from KL_BBS_BoardType where BoardType=@BoardType "
				+" UPDATE KL_BBS_Board SET BoardType =@iBoardType, BoardExp =@BoardExp, BoardOwn =@BoardOwn, BoardLive =@BoardLive WHERE (BoardID = @BoardID)";
			SqlCommand myCmd=new SqlCommand(updateStr,Conn);
			myCmd.Parameters.Add("@BoardID",SqlDbType.NVarChar,255);
			myCmd.Parameters.Add("@BoardType",SqlDbType.NVarChar,255);
			myCmd.Parameters.Add("@BoardExp",SqlDbType.NVarChar,255);
			myCmd.Parameters.Add("@UserName",SqlDbType.NVarChar,255);
			myCmd.Parameters.Add("@BoardLive",SqlDbType.Int,255);
			// DataKeys is indexed by the row's position on the current grid page, and it yields
			// the BoardID of that row.
			myCmd.Parameters["@BoardID"].Value=dgBoard.DataKeys[e.Item.ItemIndex].ToString();
			myCmd.Parameters["@BoardType"].Value=BoardType;
			myCmd.Parameters["@BoardExp"].Value=BoardExp;
			myCmd.Parameters["@UserName"].Value=UserName;
			myCmd.Parameters["@BoardLive"].Value=BoardAlive;
			myCmd.Connection.Open();
			try
			{
				myCmd.ExecuteNonQuery();
			}
			catch(SqlException SqlErr)
			{
				lMessage.Text="操作结果："+SqlErr.Message;
				lMessage.Style["Color"]="Red";
			}
			myCmd.Connection.Close();
			dgBoard.EditItemIndex=-1;
			BindDG("BoardType");
		}

		/// <summary>
		/// Only the page index changes; the sort falls back to BoardType.
		/// </summary>
		private void dgBoard_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgBoard.CurrentPageIndex=e.NewPageIndex;
			BindDG("BoardType");
		}

		/// <summary>
		/// The clicked sort column is not stored, so the next paging or edit rebind sorts by
		/// BoardType again.
		/// </summary>
		private void dgBoard_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			BindDG(e.SortExpression);
		}
		
		/// <summary>
		/// Returns a view of all users sorted by UserName, ready for binding to a list.
		/// </summary>
		public DataView ShowUserName()
		{
			string strSql;
			SqlDataAdapter myAdp;
			DataSet myDs;
			strSql="select * from KL_BBS_UserInfo order by UserName";
			myAdp=new SqlDataAdapter (strSql,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"UserInfo");
			return myDs.Tables["UserInfo"].DefaultView;
		}
		/// <summary>
		/// Returns the zero-based position of UserName in the sorted user list. For example, with
		/// users amy, bob and cat, the name "bob" gives 1. An unknown name gives 0, the same result
		/// as the first user.
		/// </summary>
		public int GetUserNameIndex(string UserName)
		{
			string strSql;
			SqlDataAdapter myAdp;
			DataSet myDs;
			strSql="select * from KL_BBS_UserInfo order by UserName";
			myAdp=new SqlDataAdapter (strSql,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"UserInfo");
			Hashtable ht=new Hashtable();
			int n=myDs.Tables["UserInfo"].Rows.Count;
			for(int i=0;i<n;i++)
				ht[myDs.Tables["UserInfo"].Rows[i]["UserName"].ToString()]=i;
			if(ht[UserName]!=null)
				return(int)ht[UserName];
			else
				return 0;
		}
		/// <summary>
		/// Returns a view of all board types sorted by name, ready for binding to a list.
		/// </summary>
		public DataView ShowBoardType()
		{
			string strSql;
			SqlDataAdapter myAdp;
			DataSet myDs;
			strSql="select * from KL_BBS_BoardType order by BoardType";
			myAdp=new SqlDataAdapter (strSql,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"UserInfo");
			return myDs.Tables["UserInfo"].DefaultView;
		}
		/// <summary>
		/// Returns the zero-based position of BoardType in the sorted type list. An unknown type
		/// gives 0, the same result as the first entry.
		/// </summary>
		public int GetBoardTypeIndex(string BoardType)
		{
			string strSql;
			SqlDataAdapter myAdp;
			DataSet myDs;
			strSql="select * from KL_BBS_BoardType order by BoardType";
			myAdp=new SqlDataAdapter (strSql,Conn);                
			myDs=new DataSet ();
			myAdp.Fill (myDs,"UserInfo");
			Hashtable ht=new Hashtable();
			int n=myDs.Tables["UserInfo"].Rows.Count;
			for(int i=0;i<n;i++)
				ht[myDs.Tables["UserInfo"].Rows[i]["BoardType"].ToString()]=i;
			if(ht[BoardType]!=null)
				return(int)ht[BoardType];
			else
				return 0;
		}

		/// <summary>
		/// Leaves edit mode before deleting, so the rebind after the delete shows no edit row. The
		/// row to delete is found through the grid key of the clicked row.
		/// </summary>
		private void dgBoard_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			dgBoard.EditItemIndex = -1;
			string deleteStr = "delete from KL_BBS_Board Where BoardID=@ID";
			SqlCommand myCmd=new SqlCommand(deleteStr,Conn);
			myCmd.Parameters.Add("@ID",SqlDbType.NVarChar,255);
			myCmd.Parameters["@ID"].Value=dgBoard.DataKeys[e.Item.ItemIndex];
			myCmd.Connection.Open();
			try
			{
				myCmd.ExecuteNonQuery();
			}
			catch(SqlException SqlErr)
			{
				lMessage.Text="操作结果："+SqlErr.Message;
				lMessage.Style["Color"]="Red";
			}
			myCmd.Connection.Close();
			BindDG("BoardType");
		}

		/// <summary>
		/// Inserts a board whose BoardId is the current maximum plus one, or 1 when the table is
		/// empty; for example, with ids 3 and 7 the new board gets 8. The type and owner names from
		/// the add form are resolved to IDs inside the batch. Errors show in red in lAddResult, and
		/// the grid is rebound either way.
		/// </summary>
		private void Button1_Click(object sender, System.EventArgs e)
		{
			string addStr="Declare @iMaxId int "
				+"Declare @iBoardType int "
				+"select @iBoardType=ID from KL_BBS_BoardType where BoardType=@BoardType"
				+"		Declare @iBoardOwn int "
				+"select @iBoardOwn=ID from KL_BBS_UserInfo where UserName=@UserName "				
				+"select @iMaxId=max(BoardId) from KL_BBS_Board "
				+"if @iMaxId is null "
				+"  select @iMaxId=1 "
				+"else "
				+"  select @iMaxId=@iMaxId+1 "
				+"  INSERT INTO KL_BBS_Board "
				+"      (BoardId, BoardType, BoardExp, BoardOwn) "
				+"VALUES (@iMaxId,@iBoardType,@BoardExp,@iBoardOwn)";

			SqlCommand myCmd=new SqlCommand(addStr,Conn);
			myCmd.Parameters.Add("@BoardType",SqlDbType.NVarChar,255);
			myCmd.Parameters.Add("@BoardExp",SqlDbType.NVarChar,255);
			myCmd.Parameters.Add("@UserName",SqlDbType.NVarChar,255);
			myCmd.Parameters["@BoardType"].Value=Add_BoardType.SelectedItem.Text;
			myCmd.Parameters["@BoardExp"].Value=tbBoardExp.Text;
			myCmd.Parameters["@UserName"].Value=Add_UserName.SelectedItem.Text;

			
			myCmd.Connection.Open();
			try
			{
				myCmd.ExecuteNonQuery();
			}
			catch(SqlException SqlErr)
			{
				lAddResult.Text=SqlErr.Message;
				lAddResult.Style["Color"]="red";
			}
			myCmd.Connection.Close();
			BindDG("BoardType");

		}
	}
}
