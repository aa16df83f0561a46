/*
 * Shows one board's articles page by page, with the board owners above them. On the first load,
 * Page_Load reads BoardId and Page, binds DataGrid1 through ShowBulletinOwner and Datagrid2
 * through the KL_BBS_ShowArticle procedure, and keeps the page count and current page in public
 * fields. The markup then calls helpers such as ShowPageInfo, GetCoolGif, ShowSymbol and Manage
 * while rendering. ShowPageInfo reads iBoardId, so it depends on Page_Load having set that field
 * first.
 */
namespace BBSv1 {
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class ListArticle : System.Web.UI.Page
{
	protected SqlConnection Conn1;
	public int iPageCount;
	public int iCurrentPageIndex;
	protected System.Web.UI.WebControls.DataGrid DataGrid1;
	protected System.Web.UI.WebControls.Button Button1;
	protected System.Web.UI.WebControls.CheckBox CheckBox1;
	protected System.Web.UI.WebControls.Button Button2;
	protected System.Web.UI.WebControls.Button Button3;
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
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion

	/// <summary>
	/// Strips the "&amp;TarUrl=" prefix and URL-decodes it to recover the return address, swaps in
	/// the management page, then appends that address again encoded as TarUrl. Example: on
	/// /ListArticle.aspx?BoardId=3 with no TarUrl, the result is
	/// /ListArticleOP.aspx?BoardId=3&amp;TarUrl=%2fListArticle.aspx%3fBoardId%3d3.
	/// </summary>
	public string Manage()
	{
		//转到管理页面,并带上返回地址
		string sManageUrl=Server.UrlDecode(GetTargetUrl().Replace("&TarUrl=",""));
		// Replace is case-sensitive, so a script name requested with other casing is left
		// unchanged.
		sManageUrl=sManageUrl.Replace("ListArticle.aspx","ListArticleOP.aspx");
		return sManageUrl+GetTargetUrl();
	}

	/// <summary>
	/// Only Essential 1 gets the image; any other value returns null, which renders nothing.
	/// </summary>
	public string GetCoolGif(int Essential)
	{
		if(Essential==1)
			return "<img src='images/cool.gif' border=0>";//热门
		return null;
	}

	public int GetUserPower(string UserName)
	{
		//判断是否是管理员
		SqlCommand Cmd=new SqlCommand("select  @UserPower=UserPower  from  KL_BBS_UserInfo  where  UserName=@UserName  if  @UserPower  is  null  select  @UserPower=0",Conn1);
		Cmd.Parameters.Add("@UserName",SqlDbType.NVarChar,255);
		Cmd.Parameters.Add("@UserPower",SqlDbType.Int,25);
		Cmd.Parameters["@UserPower"].Direction=ParameterDirection.Output;
		Cmd.Parameters["@UserName"].Value=UserName;
		int iPower;
		Cmd.Connection.Open();
		try
		{
			Cmd.ExecuteNonQuery();
			iPower=Convert.ToInt32(Cmd.Parameters["@UserPower"].Value);
		}
		catch(SqlException ex)
		{
			Response.Write(ex.Message);
			iPower=0;
		}
		Cmd.Connection.Close();
		return iPower;
	}

	/// <summary>
	/// Parses sdt with the current culture and throws if it is not a date; str is a DateTime format
	/// string.
	/// </summary>
	public string FormatString(string sdt,string str)
	{
		return DateTime.Parse(sdt).ToString(str);
	}

	private void Page_Load(object sender, System.EventArgs e)
	{
		Conn1=oConn.GetConn(Session["ConnDes"].ToString());

		if(!Page.IsPostBack)
		{
			iBoardId=JudgeIntInput("BoardId");
			ShowBulletinOwner();
			// Pages hold 20 rows, and ArticleId 0 is passed through to the procedure.
			ShowArticle(iBoardId,JudgeIntInput("Page"),20,0);
		}
	}

	public void ShowArticle(int BoardId,int CurrentPage,int PageSize,int ArticleId)
	{
		// Page 0, meaning missing or invalid input, is treated as page 1.
		if(CurrentPage==0)
			CurrentPage=1;
		SqlCommand Cmd=new SqlCommand("KL_BBS_ShowArticle",Conn1);
		Cmd.CommandType=CommandType.StoredProcedure;
		Cmd.Parameters.Add("@BoardId",SqlDbType.Int,255).Value=BoardId;
		Cmd.Parameters.Add("@CurrentPage",SqlDbType.Int,255).Value=CurrentPage;
		Cmd.Parameters.Add("@PageSize",SqlDbType.Int,255).Value=PageSize;
		Cmd.Parameters.Add("@ArticleId",SqlDbType.Int,255).Value=ArticleId;
		Cmd.Parameters.Add("@PageCount",SqlDbType.Int,255).Direction=ParameterDirection.Output;

		Cmd.Connection.Open();
		DataSet dsArticle=new DataSet();
		// Fill reads the whole result set, and only after that is the output parameter filled,
		// which is why iPageCount is read after this step.
		new SqlDataAdapter(Cmd).Fill(dsArticle,"Article");
		Datagrid2.DataSource=dsArticle;
		Datagrid2.DataBind();
		iPageCount=Convert.ToInt32(Cmd.Parameters["@PageCount"].Value);
		iCurrentPageIndex=CurrentPage;
		Cmd.Connection.Close();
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
		// This query is the one executed. The main owner is an inner join, so a board whose
		// BoardOwn matches no user returns no row, while BoardOwn1 and BoardOwn2 are left joins
		// that give null names. BoardExp is aliased as BoardType for the grid.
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

		DataSet dsOwner=new DataSet();
		new SqlDataAdapter(SQL,Conn1).Fill(dsOwner,"Owner");
		DataGrid1.DataSource=dsOwner.Tables["Owner"].DefaultView;
		DataGrid1.DataBind();
	}

	/// <summary>
	/// Returns "&amp;TarUrl=" followed by the encoded target, which is the incoming TarUrl if one
	/// is present, otherwise the current script path and query string.
	/// </summary>
	public string GetTargetUrl()
	{
		string sTarUrl=Request.QueryString["TarUrl"];
		if(sTarUrl==""||sTarUrl==null)
			return "&TarUrl="+EncodeTarget(Request.ServerVariables["Script_Name"]+"?"+Request.ServerVariables["Query_String"]);
		return "&TarUrl="+EncodeTarget(sTarUrl);
	}

	private string EncodeTarget(string sUrl)
	{
		// Any apostrophe left by UrlEncode becomes %27, so the value can sit inside the
		// single-quoted href attributes built here.
		return Server.UrlEncode(sUrl).Replace("'","%27");
	}

	/// <summary>
	/// A null or empty value fails TryParse and gives 0; a negative number also gives 0.
	/// </summary>
	public int JudgeIntInput(string sInput)
	{
		//判断输入的目标参数是否有效
		string sValue=Request.QueryString[sInput];
		int iValue;
		if(!int.TryParse(sValue,out iValue))
			return 0;
		if(iValue>=0)
			return iValue;
		return 0;
	}

	/// <summary>
	/// Builds the pager from a previous link, one link per page with the current page in bold, and
	/// a next link, all prefixed by "[页码:current/count]". Example: count 3 and current 2 give links
	/// to Page=1 and Page=3 around the numbers 1, 2 (bold) and 3. With a count of 0, no numbers
	/// appear and both ends are plain text.
	/// </summary>
	public string ShowPageInfo(int iPageCount,int iCurrentPageIndex)
	{
		string TempStr;
		//上一页
		if(iPageCount!=1&&iCurrentPageIndex>1)
			TempStr="<a href='/ListArticle.aspx?BoardID="+iBoardId+"&Page="+(iCurrentPageIndex-1).ToString()+"'>上一页</a> | ";
		else
			TempStr="上一页 | ";
		//页码
		for(int i=1;i<=iPageCount;i++)
		{
			if(i==iCurrentPageIndex)
				TempStr+="<a style='FONT-WEIGHT: bolder' href='/ListArticle.aspx?BoardID="+iBoardId+"&Page="+i.ToString()+"'>"+i.ToString()+"</a> ";
			else
				TempStr+="<a  href='/ListArticle.aspx?BoardID="+iBoardId+"&Page="+i.ToString()+"'>"+i.ToString()+"</a> ";
		}
		//下一页
		if(iPageCount!=1&&iCurrentPageIndex<iPageCount)
			TempStr+=" | <a href='/ListArticle.aspx?BoardID="+iBoardId+"&Page="+(iCurrentPageIndex+1).ToString()+"'>下一页</a> ";
		else
			TempStr+=" | 下一页";
		return "[页码:"+iCurrentPageIndex.ToString()+"/"+iPageCount.ToString()+"] "+TempStr;
	}

	/// <summary>
	/// Values 1 and 3 map to "circle"; every other value maps to "Square".
	/// </summary>
	public string ShowSymbol(int i)
	{
		if(i==1||i==3)
			return "circle";
		return "Square";
	}

	/// <summary>
	/// Counts bytes in the default encoding rather than characters, so a non-ASCII character may
	/// count as more than one.
	/// </summary>
	public string GetStringLength(string str)
	{
		return System.Text.Encoding.Default.GetBytes(str).Length.ToString();
	}
}
}
