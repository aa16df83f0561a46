/*
 * Frame page that chooses the board its main pane starts on and handles logout. Without a boardid,
 * sNavUrl points at board 1; otherwise the given value is passed through. A non-empty Login
 * parameter clears the session's user name, password and Manage entries, then redirects to
 * BBS.aspx without that parameter.
 */
namespace BBSv1 {
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class BBS : System.Web.UI.Page
{
	public string sNavUrl;

	private void Page_Load(object sender, System.EventArgs e)
	{
		if(!Page.IsPostBack)
		{
			string sBoardId=Request.QueryString["boardid"];
			// The boardid text is copied into the URL without being parsed as a number.
			if(sBoardId==""||sBoardId==null)
				sNavUrl="main.aspx?BoardID=1";
			else
				sNavUrl="main.aspx?BoardID="+sBoardId;

			//退出登录
			string sLogin=Request.QueryString["Login"];
			if(sLogin!=""&&sLogin!=null)
			{
				Session["UserName"]="";
				Session["Pwd"]="";
				Session["Manage"]="";
				// The redirect drops the Login parameter, so the reloaded page does not log out
				// again.
				Response.Redirect("BBS.aspx");
				Response.End();
			}
		}
	}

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
}
}
