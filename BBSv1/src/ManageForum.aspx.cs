/*
 * Lists, adds, edits and deletes rows of the KL_BBS_BoardType table through a DataGrid, for users
 * whose UserPower is 1. Page_Load builds the shared Conn from the session's ConnDes and checks the
 * user with GetUserPower. Any other user is redirected to the login page, with a return target
 * from GetTargetUrl. Each grid event or add click sets EditItemIndex or CurrentPageIndex, or runs
 * one SQL command, and then calls BindDG to query the table again and rebind the grid. Every
 * command opens Conn and closes it again around its single call.
 */
using System; 
using System.Data;
using System.Web; 
using System.Web.Security; 
using System.Web.UI; 
using System.Web.UI.WebControls; 
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Resources;
 
namespace BBSv1
{
	/// <summary>
	/// ManageForum 的摘要说明。
	/// </summary>
	public class ManageForum : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.DataGrid dgBoardType;
		protected System.Web.UI.WebControls.CheckBox cbBoardAlive;
		protected System.Web.UI.WebControls.Button Button1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.TextBox tbBoardType;
		protected System.Web.UI.WebControls.Label lAddResult;
		/// <summary>
		/// Supplies Conn in Page_Load, which must run before any method here uses Conn.
		/// </summary>
		protected DbConn.myConn oConn = new DbConn.myConn();
		protected System.Data.SqlClient.SqlConnection Conn;
		protected System.Web.UI.WebControls.Label lMessage;

		public int GetUserPower(string UserName)
		{
			int UserPower;
			string strSel;
			// If no row matches the name, @UserPower stays null and the batch sets it to 0, so an
			// unknown user gets power 0.
			strSel = "select @UserPower=UserPower from KL_BBS_UserInfo where UserName=@UserName if @UserPower is null select @UserPower=0";
			SqlCommand myCommand = new SqlCommand(strSel,Conn);

			myCommand.Parameters.Add("@UserName", SqlDbType.VarChar, 255);
			myCommand.Parameters.Add("@UserPower", System.Data.SqlDbType.Int, 25);

			myCommand.Parameters["@UserPower"].Direction = ParameterDirection.Output;
			myCommand.Parameters["@UserName"].Value = UserName;

			myCommand.Connection.Open();
			try 
			{ 
				myCommand.ExecuteNonQuery();				
				UserPower = Convert.ToInt32(myCommand.Parameters["@UserPower"].Value);
			} 
			catch (SqlException se) 
			{
				// On a SQL error the message is written into the response and 0 is returned, which
				// Page_Load treats as not allowed.
				Response.Write(se.Message);
				UserPower=0;
			}
			
			myCommand.Connection.Close();

			return UserPower;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// 在此处放置用户代码以初始化页面

			Conn = oConn.GetConn(Session["ConnDes"].ToString());

			// Only power 1 passes. The first load binds the grid; on postbacks the grid keeps its
			// rows in view state, and the event handlers rebind it themselves.
			if(GetUserPower(Session["UserName"].ToString())!=1)
				Response.Redirect("/Login.aspx?" + GetTargetUrl());
			else if(!IsPostBack)
				BindDG("ID");
			
			// Runs before the event handlers, so a message set by an update or delete is shown for
			// that response only.
			lMessage.Text="";
		}

		/// <summary>
		/// sort is a DataView sort expression, such as "ID" or a column's SortExpression. CONVERT
		/// style 20 turns RegDate into yyyy-mm-dd hh:mi:ss text, so it sorts as a string.
		/// </summary>
		public void BindDG(string sort)
		{
			//定义查询字符串
			string strSel = "SELECT ID, BoardType, BoardAlive, CONVERT(varchar, RegDate, 20) as RegDate FROM KL_BBS_BoardType";       
			//创建数据库适配对象和数据集
			SqlDataAdapter myCommand = new SqlDataAdapter(strSel, Conn);
			DataSet CID = new DataSet();
			myCommand.Fill(CID,"BoardType");
			//创建DataView实例
			DataView Source = CID.Tables["BoardType"].DefaultView;
			//根据选定的列排序
			Source.Sort = sort;
			//数据绑定
			dgBoardType.DataSource = Source;
			dgBoardType.DataBind();
		}

		public string GetTargetUrl()
		{
			string TarUrl;
			// An incoming TarUrl is passed on, encoded again, so that repeated redirects keep the
			// first target; otherwise the current path and query, encoded, become the target.
			if (Request.QueryString["TarUrl"] == "" || Request.QueryString["TarUrl"] == null)
				TarUrl = "&TarUrl=" + Server.UrlEncode(Request.ServerVariables["Script_Name"] + "?" + Request.ServerVariables["Query_String"]);
			else
				TarUrl = "&TarUrl=" + Server.UrlEncode(Request.QueryString["TarUrl"]);

			// For example, /ManageForum.aspx?x=1 with no TarUrl gives "&TarUrl=" followed by the
			// encoded "/ManageForum.aspx?x=1". The leading & joins it after the "?" in Page_Load's
			// redirect.
			return TarUrl;
		}

		#region Web 窗体设计器生成的代码
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: 该调用是 ASP.NET Web 窗体设计器所必需的。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{    
			this.dgBoardType.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgBoardType_PageIndexChanged);
			this.dgBoardType.CancelCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoardType_CancelCommand);
			this.dgBoardType.EditCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoardType_EditCommand);
			this.dgBoardType.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgBoardType_SortCommand);
			this.dgBoardType.UpdateCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoardType_UpdateCommand);
			this.dgBoardType.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgBoardType_DeleteCommand);
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		private void dgBoardType_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			// The chosen order lasts only for this bind; the other handlers rebind by ID.
			BindDG(e.SortExpression);
		}

		private void dgBoardType_EditCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			// ItemIndex is the row's position on the current page, which is what EditItemIndex
			// expects.
			dgBoardType.EditItemIndex = e.Item.ItemIndex; 
			// Copies the row's label text into the add box. The item must hold a Label named
			// Show_BoardType, or the cast result is null and reading Text throws.
			tbBoardType.Text = ((Label)e.Item.FindControl("Show_BoardType")).Text;
			BindDG("ID");
		}

		private void dgBoardType_CancelCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			dgBoardType.EditItemIndex = -1; 
			BindDG("ID"); 
 
		}

		private void dgBoardType_UpdateCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			string Edit_BoardType = ((TextBox)e.Item.FindControl("Edit_BoardType")).Text;
			string Edit_BoardAlive = ((CheckBox)e.Item.FindControl("Edit_BoardAlive")).Checked.ToString();          
			// DataKeys is indexed by row position on the current page and gives that row's key
			// value.
			string id = dgBoardType.DataKeys[e.Item.ItemIndex].ToString();

			
			int BoardAlive_Edit;
			// Checked.ToString() gives "True" or "False", lowercased here, so checked maps to 1
			// and unchecked to 0.
			switch(Edit_BoardAlive.ToLower())  
			{
				case "true":
					BoardAlive_Edit=1;
					break;
				case "false":
					BoardAlive_Edit=0;
					break;
				default:
					BoardAlive_Edit=0;
					break;
			}
			string strUpdate = "UPDATE KL_BBS_BoardType SET BoardType =@BoardType, BoardAlive =@BoardAlive WHERE (ID = @ID)";
			SqlCommand myCommand = new SqlCommand(strUpdate,Conn);
			myCommand.Parameters.Add("@BoardType", SqlDbType.VarChar, 255);
			myCommand.Parameters["@BoardType"].Value = Edit_BoardType;
			myCommand.Parameters.Add("@BoardAlive", SqlDbType.Int);
			myCommand.Parameters["@BoardAlive"].Value = BoardAlive_Edit;
			myCommand.Parameters.Add("@ID", SqlDbType.VarChar, 255);
			myCommand.Parameters["@ID"].Value = id;
			myCommand.Connection.Open();
			try 
			{ 
				myCommand.ExecuteNonQuery();
			} 
			catch (SqlException se) 
			{
				lMessage.Text = "操作结果：" + se.Message;
				lMessage.Style["Color"] = "Red";
			}
			myCommand.Connection.Close();

			// Edit mode ends even when the update failed, and the error stays in lMessage.
			dgBoardType.EditItemIndex = -1;  
			BindDG("ID");
		}

		private void dgBoardType_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			string strDelete;
			strDelete = "delete from KL_BBS_BoardType where ID=@ID";

			SqlCommand myCommand = new SqlCommand(strDelete,Conn);

			myCommand.Parameters.Add("@ID", SqlDbType.VarChar, 255);
			myCommand.Parameters["@ID"].Value = dgBoardType.DataKeys[e.Item.ItemIndex].ToString();

			myCommand.Connection.Open();
			try 
			{ 
				myCommand.ExecuteNonQuery();
			} 
			catch (SqlException se) 
			{
				lMessage.Text = "操作结果：" + se.Message;
				lMessage.Style["Color"] = "Red";
			}
			myCommand.Connection.Close();

			BindDG("ID");
		}


		private void Button1_Click(object sender, System.EventArgs e)
		{
			// 在此处添加新分区

			string strAdd;
			// The new ID is one more than the current maximum, or 1 for an empty table; for
			// example, a maximum of 7 gives 8. New boards start with BoardAlive 0.
			strAdd = "Declare @ID int select @ID=max(ID)+1 from KL_BBS_BoardType if @ID is null select @ID=1  INSERT INTO KL_BBS_BoardType       (BoardType, BoardAlive, ID) VALUES (@BoardType,0,@ID)";

			SqlCommand myCommand = new SqlCommand(strAdd,Conn);
			myCommand.Parameters.Add("@BoardType", SqlDbType.VarChar, 255);
			myCommand.Parameters["@BoardType"].Value = tbBoardType.Text;


			myCommand.Connection.Open();
			try 
			{ 
				myCommand.ExecuteNonQuery();
				// Clears any earlier add message after a successful insert.
				lAddResult.Text = "";
			} 
			catch (SqlException se) 
			{
				// 2627 is SQL Server's error number for a primary key or unique constraint
				// violation.
				if(se.Number==2627)
				{
					lAddResult.Text = "你输入的数据已经存在！";
					lAddResult.Style["color"] = "red";
				}
				else
				{
					lAddResult.Text = se.Message + se.Number;
					lAddResult.Style["color"] = "red";
				}
			}
			myCommand.Connection.Close();

			BindDG("ID");
		}

		private void dgBoardType_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			// The page index is set before rebinding so that the grid shows the requested page.
			dgBoardType.CurrentPageIndex = e.NewPageIndex;
			BindDG("ID");
		}
	}
}
