/*
 * Content page that picks what to load in its main pane. Page_Load reads NavUrl and boardid on
 * every request, not only the first. boardid defaults to "5", and NavUrl defaults to
 * ListArticle.aspx for that board; both are kept as strings for the markup.
 */
namespace BBSv1 {
using System;
using System.Drawing.Imaging;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class main : System.Web.UI.Page
{
	private void Page_Load(object sender, System.EventArgs e)
	{
		// Put user code to initialize the page here
        sNavUrl=Request.QueryString["NavUrl"];
        // boardid is kept as text and is never parsed.
        iboardid= Request.QueryString["boardid"];
        if((iboardid==""||iboardid==null))
            iboardid="5";
        if((sNavUrl==""||sNavUrl==null))
            sNavUrl="ListArticle.aspx"+"?BoardID="+iboardid;

	}

	#region Web Form Designer generated code
	override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		base.OnInit(e);
	}
		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{    
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion

    /// <summary>
    /// Rendered by the markup; a NavUrl from the query string is used exactly as given.
    /// </summary>
    public string sNavUrl;
    public string iboardid;
}
}
