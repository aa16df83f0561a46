/*
 * Login form whose button handler checks the credentials through Login.ValidateLogin using this
 * page's connection. A result containing "欢迎" counts as success: the name and password are then
 * stored in the session, and the user is sent to TarUrl if IsLocalUrl accepts it. Any other result
 * is shown in red.
 */
namespace BBSv1 {
using System;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class Login : System.Web.UI.Page
{
	protected System.Web.UI.WebControls.ImageButton ImageButton1;
	protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
	protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
	protected System.Web.UI.WebControls.TextBox tbUserName;
	protected System.Web.UI.WebControls.TextBox tbPwd;
	protected System.Web.UI.WebControls.Label lMessage;
	protected System.Data.SqlClient.SqlConnection Conn;

	private void Page_Load(object sender, System.EventArgs e)
	{
         Conn=oConn.GetConn(Session["ConnDes"].ToString());
		// 在此处放置用户代码以初始化页面
		if(!Page.IsPostBack)
		{
		}
	}
      protected DbConn.myConn oConn =new DbConn.myConn();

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
		this.ImageButton1.Click += new System.Web.UI.ImageClickEventHandler(this.ImageButton1_Click);
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion

	private void ImageButton1_Click(object sender, System.Web.UI.ImageClickEventArgs e)
	{
		global::Login.ValidateLogin o=new global::Login.ValidateLogin();
		// The name and password are handed over only when both boxes are non-empty.
		if(tbUserName.Text!=""&&tbPwd.Text!="")
		{
			o.UserName=tbUserName.Text;
			o.Pwd=tbPwd.Text;
		}
         o.SqlConn=Conn;
		o.ValidateNow();
		// Success is recognised only by that substring appearing in the result text.
		if(o.Result.IndexOf("欢迎")!=-1)
		{
			Session["UserName"]=tbUserName.Text;
			Session["Pwd"]=tbPwd.Text;
			lMessage.Text="操作结果 ["+o.Result+"]";
			// With no TarUrl, or one that is rejected, the user stays on this page and sees the
			// message.
			if(Request.QueryString["TarUrl"]!=""&&Request.QueryString["TarUrl"]!=null&&IsLocalUrl(Request.QueryString["TarUrl"]))
				Response.Redirect(Request.QueryString["TarUrl"]);
			
		}
		else
		{
			lMessage.Text="操作结果 ["+o.Result+"]";
			lMessage.Style["Color"]="red";
		}
	}

	private static bool IsLocalUrl(string url)
	{
		foreach(char c in url)
			if(c<' ')
				return false;
		if(url.StartsWith("//")||url.StartsWith("/\\")||url.StartsWith("\\"))
			return false;
		int iColon=url.IndexOf(':');
		int iEnd=url.IndexOfAny(new char[]{'/','?','#'});
		return iColon==-1||(iEnd!=-1&&iColon>iEnd);
	}
}
}
