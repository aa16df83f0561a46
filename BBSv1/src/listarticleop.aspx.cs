/*
 * Management copy of the board list, open only to users with UserPower 1 or the board's owner.
 * Page_Load runs the permission check before binding anything and sends everyone else to
 * /Login.aspx, with TarUrl pointing back here. Listing works as on ListArticle: owners go into
 * DataGrid1, and Datagrid2 is filled from KL_BBS_ShowArticle with 20 rows per page. Every pager
 * link carries TarUrl, so the return address survives paging, and Manage turns that address back
 * into a link to the public list.
 */
namespace BBSv1 {
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class ListArticleOP : System.Web.UI.Page
{
	protected SqlConnection Conn1;
	public int iPageCount;
	public int iCurrentPageIndex;
	protected System.Web.UI.WebControls.DataGrid DataGrid1;
	protected System.Web.UI.WebControls.CheckBox CheckBox1;
	protected System.Web.UI.WebControls.DataGrid Datagrid2;
	public int iBoardId;

    protected DbConn.myConn oConn=new DbConn.myConn();

	#region Web Form Designer generated code
	override protected void OnInit(EventArgs e)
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
		this.Datagrid2.DeleteCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.Datagrid2_DeleteCommand);
		this.Load += new System.EventHandler(this.Page_Load);

	}
	#endregion

	/// <summary>
	/// Decodes the TarUrl, or the current address when none is given, and points it back at
	/// ListArticle.aspx. Example: TarUrl=%2fListArticle.aspx%3fBoardId%3d3 gives
	/// /ListArticle.aspx?BoardId=3. Unlike ListArticle.Manage, this appends no TarUrl.
	/// </summary>
	public string Manage()
	{
		string TempStr=Server.UrlDecode(GetTargetUrl().Replace("&TarUrl=",""));
		TempStr=TempStr.Replace("ListArticleOP.aspx","ListArticle.aspx");
		return TempStr;
	}

        /// <summary>
        /// Same rule as elsewhere: an unknown user gets 0, and a SQL error is written to the
        /// response and also gives 0.
        /// </summary>
        public int GetUserPower(string UserName)
	{
		//判断是否是管理员
		string SQL="select  @UserPower=UserPower  from  KL_BBS_UserInfo  where  UserName=@UserName  if  @UserPower  is  null  select  @UserPower=0";
		SqlCommand Cmd=new SqlCommand(SQL,Conn1);
		Cmd.Parameters.Add("@UserName",SqlDbType.NVarChar,255);
		Cmd.Parameters.Add("@UserPower",SqlDbType.Int,25);
		Cmd.Parameters["@UserPower"].Direction=ParameterDirection.Output;
		Cmd.Parameters["@UserName"].Value=UserName;
		Cmd.Connection.Open();
		int iResult;
		try
		{
			Cmd.ExecuteNonQuery();
			iResult=Convert.ToInt32(Cmd.Parameters["@UserPower"].Value);
		}
		catch(SqlException myException)
		{
			Response.Write(myException.Message);
			iResult=0;
		}
		Cmd.Connection.Close();
		return iResult;
	}
     
	public string FormatString(string sdt,string str)
	{
		return DateTime.Parse(sdt).ToString(str);
	}
    
	/// <summary>
	/// Only the first row's cell is returned, as a string, and null comes back when no row matches.
	/// </summary>
	public string GetValueFromTable(string SQL,string TarCol)
	{
		//生成查询的DataSet,从第一行指定列获取值，返回指定值；没有行时返回null
		SqlDataAdapter MyCommand = new SqlDataAdapter(SQL, Conn1);
		DataSet MyDataSet = new DataSet();
		MyCommand.Fill(MyDataSet,"Value");
		if(MyDataSet.Tables["Value"].Rows.Count==0)
			return null;
		return MyDataSet.Tables["Value"].Rows[0][TarCol].ToString();
	}

	private void Page_Load(object sender, System.EventArgs e)
	{
		// 在此处放置用户代码以初始化页面
		Conn1=oConn.GetConn(Session["ConnDes"].ToString());

		if(!this.Page.IsPostBack)
		{	
			// The board id is an int, so only digits reach the owner query below.
			iBoardId=JudgeIntInput("BoardId");
			string TempBoardOwner=
				"SELECT KL_BBS_UserInfo.UserName "
				+"FROM KL_BBS_Board INNER JOIN "
				+"      KL_BBS_UserInfo ON KL_BBS_Board.BoardOwn = KL_BBS_UserInfo.Id "
				+"WHERE (KL_BBS_Board.BoardID = "+iBoardId+")";
			// Unlike ArticleOP, this owner match ignores case as well as surrounding spaces; a
			// board without an owner row gives null, which never matches.
			if((GetUserPower(Session["UserName"].ToString())==1)||(GetValueFromTable(TempBoardOwner,"UserName")?.Trim().ToLower()==Session["UserName"].ToString().Trim().ToLower()))
			{
				ShowBulletinOwner();
				ShowArticle(iBoardId,JudgeIntInput("Page"),20,0);
			}
			else
			{
				// GetTargetUrl begins with "&", so the query reads "?&TarUrl=…". After a
				// successful login, Login redirects there only if IsLocalUrl accepts it;
				// Response.End stops this page.
				Response.Redirect("/Login.aspx?"+GetTargetUrl());
				Response.End();
			}
		}
	}

	public void ShowArticle(int BoardId,int CurrentPage,int PageSize,int ArticleId)
	{
		if(CurrentPage==0)
			CurrentPage=1;
		SqlCommand myCommand=new SqlCommand("KL_BBS_ShowArticle",Conn1);
		myCommand.CommandType=CommandType.StoredProcedure;
		myCommand.Parameters.Add("@BoardId",SqlDbType.Int,255);
		myCommand.Parameters.Add("@CurrentPage",SqlDbType.Int,255);
		myCommand.Parameters.Add("@PageSize",SqlDbType.Int,255);
		myCommand.Parameters.Add("@ArticleId",SqlDbType.Int,255);
		myCommand.Parameters.Add("@PageCount",SqlDbType.Int,255);
		myCommand.Parameters["@PageCount"].Direction=ParameterDirection.Output;
		myCommand.Parameters["@BoardId"].Value=BoardId;
		myCommand.Parameters["@CurrentPage"].Value=CurrentPage;
		myCommand.Parameters["@PageSize"].Value=PageSize;
		myCommand.Parameters["@ArticleId"].Value=ArticleId;
		
		myCommand.Connection.Open();

		SqlDataAdapter MyCommand = new SqlDataAdapter(myCommand);
		DataSet MyDataSet = new DataSet();
		MyCommand.Fill(MyDataSet,"Article");
		Datagrid2.DataSource=MyDataSet;
		Datagrid2.DataBind();
		iPageCount = Convert.ToInt32(myCommand.Parameters["@PageCount"].Value);
		iCurrentPageIndex = CurrentPage;
		myCommand.Connection.Close();
	}

	public void ShowBulletinOwner()
	{
		string SQL="SELECT KL_BBS_BoardType.BoardType, KL_BBS_UserInfo.UserName, "
			+"      KL_BBS_UserInfo_1.UserName AS UserName1, "
			+"      KL_BBS_UserInfo_2.UserName AS UserName2 , KL_BBS_UserInfo.Email,  KL_BBS_UserInfo_1.Email AS Email1, KL_BBS_UserInfo_2.Email AS Email2 "
			+"FROM KL_BBS_Board INNER JOIN "
			+"      KL_BBS_BoardType ON "
			+"      KL_BBS_Board.BoardType = KL_BBS_BoardType.ID LEFT OUTER JOIN "
			+"      KL_BBS_UserInfo KL_BBS_UserInfo_1 ON "
			+"      KL_BBS_Board.BoardOwn1 = KL_BBS_UserInfo_1.Id LEFT OUTER JOIN "
			+"      KL_BBS_UserInfo ON "
			+"      KL_BBS_Board.BoardOwn = KL_BBS_UserInfo.Id LEFT OUTER JOIN "
			+"      KL_BBS_UserInfo KL_BBS_UserInfo_2 ON "
			+"      KL_BBS_Board.BoardOwn2 = KL_BBS_UserInfo_2.Id "
			+"WHERE (KL_BBS_Board.BoardID ="+JudgeIntInput("BoardId")+")";
		// This is the executed query, with the same join rules as in ListArticle: a missing main
		// owner drops the row, while missing second and third owners give nulls.
		SQL="SELECT KL_BBS_UserInfo_1.UserName, KL_BBS_UserInfo_1.Email, "
			+"      KL_BBS_Board.BoardExp as BoardType, KL_BBS_UserInfo_2.UserName AS UserName1, "
			+"      KL_BBS_UserInfo_2.Email AS Email1, KL_BBS_UserInfo_3.UserName AS UserName2, "
			+"      KL_BBS_UserInfo_3.Email AS Email2 "
			+"FROM KL_BBS_Board INNER JOIN "
			+"     KL_BBS_UserInfo KL_BBS_UserInfo_1 ON "
			+"      KL_BBS_Board.BoardOwn = KL_BBS_UserInfo_1.Id LEFT OUTER JOIN "
			+"     KL_BBS_UserInfo KL_BBS_UserInfo_3 ON "
			+"      KL_BBS_Board.BoardOwn2 = KL_BBS_UserInfo_3.Id LEFT OUTER JOIN "
			+"     KL_BBS_UserInfo KL_BBS_UserInfo_2 ON "
			+"      KL_BBS_Board.BoardOwn1 = KL_BBS_UserInfo_2.Id "
			+"WHERE (KL_BBS_Board.BoardID = "+JudgeIntInput("BoardId")+")";
		
		SqlDataAdapter MyCommand = new SqlDataAdapter(SQL, Conn1);
		DataSet MyDataSet = new DataSet();
		MyCommand.Fill(MyDataSet,"Owner");
	
		DataGrid1.DataSource=MyDataSet.Tables["Owner"].DefaultView;
		DataGrid1.DataBind();
	}

	/// <summary>
	/// An incoming TarUrl arrives already decoded and is encoded again here, so paging passes the
	/// same return address along unchanged.
	/// </summary>
	public string GetTargetUrl()
	{
		string TempUrl;
		if((Request.QueryString["TarUrl"]!="")&&(Request.QueryString["TarUrl"]!=null))
			TempUrl="&TarUrl="+EncodeTarget(Request.QueryString["TarUrl"]);
		else
			TempUrl="&TarUrl="+EncodeTarget(Request.ServerVariables["Script_Name"]+"?"+Request.ServerVariables["Query_String"]);
		return TempUrl;
	}

	private string EncodeTarget(string sUrl)
	{
		return Server.UrlEncode(sUrl).Replace("'","%27");
	}
	/// <summary>
	/// Missing, non-numeric or negative input gives 0.
	/// </summary>
	public int JudgeIntInput(string sInput)
	{
		//判断输入的目标参数是否有效
		int iValue;
		if((Request.QueryString[sInput]!="")&&(Request.QueryString[sInput]!=null))
			if(int.TryParse(Request.QueryString[sInput],out iValue)&&((iValue>0)||(iValue==0)))
				return iValue;
			else
				return 0;
		else
			return 0;
	}
	
	/// <summary>
	/// Same pager layout as ListArticle, but the links target ListArticleOP.aspx and each one
	/// appends GetTargetUrl. Example: count 2 and current 1 give plain "上一页", links 1 (bold) and 2,
	/// and a next link to Page=2.
	/// </summary>
	public string ShowPageInfo(int iPageCount,int iCurrentPageIndex)
	{
		string TempStr="";
		//上一页
		if(iPageCount==1)
			TempStr="上一页 | ";
		else
		{
			if(iCurrentPageIndex>1)//确保不是第一页
				TempStr="<a href='/ListArticleOP.aspx?BoardID="+iBoardId+"&Page="+(iCurrentPageIndex-1).ToString()+GetTargetUrl()+"'>上一页</a>"+" | ";
			else
				TempStr="上一页 | ";
		}
		//中间部分
		for(int i=1;i<=iPageCount;i++)
		{
			if(iCurrentPageIndex==i)
				TempStr=TempStr
					+"<a style='FONT-WEIGHT: bolder' href='/ListArticleOP.aspx?BoardID="
					+iBoardId
					+"&Page="
					+i.ToString()
					+GetTargetUrl()
					+"'>"
					+i.ToString()
					+"</a> ";
			else
				TempStr=TempStr
					+"<a  href='/ListArticleOP.aspx?BoardID="
					+iBoardId
					+"&Page="
					+i.ToString()
					+GetTargetUrl()
					+"'>"
					+i.ToString()
					+"</a> ";
		}
		//下一页
		if(iPageCount==1)
			TempStr=TempStr+" | 下一页";
		else
		{
			if(iCurrentPageIndex<iPageCount)//确保不是最后一页
				TempStr=TempStr+" | <a href='/ListArticleOP.aspx?BoardID="+iBoardId+"&Page="+(iCurrentPageIndex+1).ToString()+GetTargetUrl()+"'>下一页</a> ";
			else
				TempStr=TempStr+" | 下一页";
		}
		return "[页码:"+iCurrentPageIndex.ToString()+"/"+iPageCount.ToString()+"] "+TempStr;
	}

	/// <summary>
	/// 1 and 3 give "circle"; 2 and every other value give "Square".
	/// </summary>
	public string ShowSymbol(int i)
	{
		if(i==1)//删格
			return "circle";
		else if(i==2)//实心点
			return "Square";
		else if(i==3)//空心点
			return "circle";
		else//其它
			return "Square";		
	}

	/// <summary>
	/// Byte count under the default encoding, not a character count.
	/// </summary>
	public string GetStringLength(string str)
	{
		return System.Text.Encoding.Default.GetBytes(str).Length.ToString();
	}
    /// <summary>
    /// Returns the image only for Essential 1, otherwise null.
    /// </summary>
    public string GetCoolGif(int Essential)
{
		if(Essential==1)
			return "<img src='images/cool.gif' border=0>";//热门
		else
			return null;
	}

    /// <summary>
    /// Handles Datagrid2's delete command by writing its CommandName into the response; nothing
    /// else happens.
    /// </summary>
    private void Datagrid2_DeleteCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
    {
         Response.Write(e.CommandName);
    }
}
}
