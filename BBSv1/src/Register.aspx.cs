/*
 * Serves one form for both signing up a new forum user and editing the logged-in user's profile.
 * Page_Load takes a connection from oConn on every request. On the first request only, LoginFlag
 * checks Session["UserName"]: if it is set, the form is filled from KL_BBS_UserInfo and shows
 * ModBt; otherwise it shows RegBt with an empty form. Both buttons call the stored procedure
 * KL_Register, with @iFlag 0 to register and 1 to modify. A successful registration writes the
 * name and password into the session, and the next LoginFlag call then switches the page into edit
 * mode.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;

namespace BBSv1
{
	public class Register : Page
	{
		protected System.Web.UI.WebControls.Label RegErrorLB;
		protected System.Web.UI.WebControls.TextBox NameTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
		protected System.Web.UI.WebControls.RadioButton Gender1CB;
		protected System.Web.UI.WebControls.RadioButton Gender2CB;
		protected System.Web.UI.WebControls.TextBox BirthDayTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;
		protected System.Web.UI.WebControls.TextBox AddressTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
		protected System.Web.UI.WebControls.TextBox ZipTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;
		protected System.Web.UI.WebControls.TextBox UserNameTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator6;
		protected System.Web.UI.WebControls.TextBox EmailTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator7;
		protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator3;
		protected System.Web.UI.WebControls.TextBox PwdTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator8;
		protected System.Web.UI.WebControls.TextBox PwdRepeatTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator9;
		protected System.Web.UI.WebControls.CompareValidator CompareValidator1;
		protected System.Web.UI.WebControls.TextBox SecurityTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator10;
		protected System.Web.UI.WebControls.TextBox SecurityAnswerTB;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator11;
		protected System.Web.UI.WebControls.Button RegBt;
		protected System.Web.UI.WebControls.Button ModBt;
		protected System.Web.UI.HtmlControls.HtmlSelect ProvinceDL;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Conn1 is set here on every request, postbacks included, because the click handlers
			// run after Load and use it. Session["ConnDes"] must hold a value, or ToString throws.
			Conn1=oConn.GetConn(Session["ConnDes"].ToString());
			// Clearing the label on each request means a message shows only on the response for
			// the action that set it.
			RegErrorLB.Text="";
			// Runs only on the first request, so that on postback the posted field values are not
			// overwritten by reloaded data.
			if(!Page.IsPostBack)
				LoginFlag();
		}

		#region Web

		protected DbConn.myConn oConn=new DbConn.myConn();
		
		/// <summary>
		/// Null until Page_Load assigns it.
		/// </summary>
		protected System.Data.SqlClient.SqlConnection Conn1;

	
		/// <summary>
		/// Expects at least one row matching both UserName and Pwd, because every field is read
		/// from Rows[0].
		/// </summary>
		public void ReadUserInfo(string UserName,string Pwd)
		{
			// CONVERT style 126 renders BirthDay in ISO 8601 form, e.g. 2001-05-17T00:00:00, which
			// the Substring(0,10) below cuts to 2001-05-17 for the text box.
			string SQL="SELECT UserName,  RegDate, Id, Pwd, Email, Name,       Sex, CONVERT(varchar, BirthDay,126) AS BirthDay , Address, Province, PostCode, Question, Answer, OriginPwd, Type,       UserPower FROM KL_BBS_UserInfo WHERE (UserName = @UserName) AND (Pwd = @Pwd)";

			// Fill opens and closes Conn1 itself when it is closed, so no explicit Open is needed
			// here.
			SqlDataAdapter myCommand=new SqlDataAdapter(SQL,Conn1);
			myCommand.SelectCommand.Parameters.Add(new SqlParameter("@UserName",UserName));
			myCommand.SelectCommand.Parameters.Add(new SqlParameter("@Pwd",Pwd));
			DataSet myDataSet=new DataSet();
			myCommand.Fill(myDataSet,"UserInfo");
			
			UserNameTB.Text=UserName;
			NameTB.Text=myDataSet.Tables["UserInfo"].Rows[0]["Name"].ToString();
			BirthDayTB.Text=myDataSet.Tables["UserInfo"].Rows[0]["BirthDay"].ToString().Substring(0,10);
			AddressTB.Text=myDataSet.Tables["UserInfo"].Rows[0]["Address"].ToString();
			ZipTB.Text=myDataSet.Tables["UserInfo"].Rows[0]["PostCode"].ToString();
			EmailTB.Text=myDataSet.Tables["UserInfo"].Rows[0]["Email"].ToString();
			SecurityTB.Text=myDataSet.Tables["UserInfo"].Rows[0]["Question"].ToString();
			SecurityAnswerTB.Text=myDataSet.Tables["UserInfo"].Rows[0]["Answer"].ToString();
			// The province is held back because ShowProvinceList rebinds ProvinceDL, and an item
			// can only be selected after binding.
			string TempProvincen=myDataSet.Tables["UserInfo"].Rows[0]["Province"].ToString();

			// A bit column gives "True"/"False" from ToString, lowered and compared to "true". Any
			// other value, including an empty string from DBNull, checks Gender2CB.
			if(myDataSet.Tables["UserInfo"].Rows[0]["Sex"].ToString().ToLower()=="true")
				Gender1CB.Checked=true;
			else
				Gender2CB.Checked=true;

			ShowProvinceList();
			// The stored Province must equal the value of an item in the bound list, since
			// FindByValue returns null when nothing matches.
			ProvinceDL.Items.FindByValue(TempProvincen).Selected=true;
		}

		/// <summary>
		/// Binds every row of KL_Province to ProvinceDL through the table's DefaultView.
		/// </summary>
		public void ShowProvinceList()
		{
			string SQL="SELECT KL_Province.Id ,KL_Province.Province FROM KL_Province";

			SqlDataAdapter myCommand=new SqlDataAdapter(SQL,Conn1);
			DataSet myDataSet=new DataSet();
			myCommand.Fill(myDataSet,"ListProvince");

			ProvinceDL.DataSource=myDataSet.Tables["ListProvince"].DefaultView;
			ProvinceDL.DataBind();
		}

		#endregion

		#region 本页文件方法

		/// <summary>
		/// Both buttons stay rendered and are only hidden with the CSS display style, so either one
		/// can still post back. Session["UserName"] must not be null, because ToString is called on
		/// it first.
		/// </summary>
		public void LoginFlag()
		{
			if(Session["UserName"].ToString()!="" && Session["UserName"].ToString()!=null)
			{
				RegBt.Style["Display"]="none";
				ModBt.Style["display"]="";
				// Reloads the form using the credentials held in the session.
				ReadUserInfo(Session["UserName"].ToString(),Session["Pwd"].ToString());
			}
			else
			{
				RegBt.Style["Display"]="";
				ModBt.Style["display"]="none";
				ShowProvinceList();
			}
		}
		#endregion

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			RegBt.Click += new System.EventHandler(this.RegBt_Click);
			ModBt.Click += new System.EventHandler(this.ModBt_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		/// <summary>
		/// Registers a new user from the form fields and reports the procedure's result code in
		/// RegErrorLB.
		/// </summary>
		private void RegBt_Click(object sender, System.EventArgs e)
		{
			SqlCommand myCommand=new SqlCommand("KL_Register",Conn1);
			
			myCommand.CommandType=CommandType.StoredProcedure;
			myCommand.Parameters.Add(new SqlParameter("@iFlag",SqlDbType.Int,255));
			myCommand.Parameters.Add(new SqlParameter("@sName",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sProvince",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sGender",SqlDbType.VarChar,255));			
			myCommand.Parameters.Add(new SqlParameter("@sBirth",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sAddress",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@iPostCode",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sUserName",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sEmail",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sPwd",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sPwdTemp",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sQuestion",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@sAnswer",SqlDbType.VarChar,255));
			myCommand.Parameters.Add(new SqlParameter("@iResult",SqlDbType.Int,255));

			// @iFlag 0 here and 1 in ModBt_Click tell the shared KL_Register procedure which call
			// this is.
			myCommand.Parameters["@iFlag"].Value=0;
			myCommand.Parameters["@sName"].Value=NameTB.Text;
			myCommand.Parameters["@sProvince"].Value=ProvinceDL.Value;
			
			// The gender is sent as 1 or 0 even though the parameter is VarChar, so it reaches the
			// procedure as "1" or "0".
			if(Gender1CB.Checked)			
				myCommand.Parameters["@sGender"].Value=1;			
			else			
				myCommand.Parameters["@sGender"].Value=0;

			myCommand.Parameters["@sBirth"].Value=BirthDayTB.Text;
			myCommand.Parameters["@sAddress"].Value=AddressTB.Text;
			myCommand.Parameters["@iPostCode"].Value=ZipTB.Text;
			myCommand.Parameters["@sUserName"].Value=UserNameTB.Text;
			myCommand.Parameters["@sEmail"].Value=EmailTB.Text;
			myCommand.Parameters["@sPwd"].Value=PwdTB.Text;
			// The same password text goes to both @sPwd and @sPwdTemp.
			myCommand.Parameters["@sPwdTemp"].Value=PwdTB.Text;
			myCommand.Parameters["@sQuestion"].Value=SecurityTB.Text;
			myCommand.Parameters["@sAnswer"].Value=SecurityAnswerTB.Text;
			// Marked as output so that its value can be read after ExecuteNonQuery.
			myCommand.Parameters["@iResult"].Direction=ParameterDirection.Output;
			
			myCommand.Connection.Open();
			try
			{
				myCommand.ExecuteNonQuery();
				// Result codes: 1 means the user name already exists, 3 means an unknown error,
				// and any other value is treated as success.
				if((int)myCommand.Parameters["@iResult"].Value==1)
				{
					RegErrorLB.Text="[用户名已存在，请重新选择用户名！]";	
					RegErrorLB.Style["color"]="white";
				}
				else if((int)myCommand.Parameters["@iResult"].Value==3)
				{
					RegErrorLB.Text="[未知错误，请联系管理员！]";	
					RegErrorLB.Style["color"]="white";
				}
				else
				{
					RegErrorLB.Text="[注册成功，欢迎你加入！]";	
					RegErrorLB.Style["color"]="white";
					// Storing the new credentials makes the following LoginFlag find a user and
					// load the new account into edit mode.
					Session["UserName"]=UserNameTB.Text;
					Session["Pwd"]=PwdTB.Text;
					LoginFlag();
				}
			}
			catch(SqlException SqlErr)
			{
				// The full exception text is shown in the label instead of being rethrown.
				RegErrorLB.Text="["+SqlErr.ToString()+"]";	
				RegErrorLB.Style["color"]="white";
			}
			myCommand.Connection.Close();
			// Runs whatever the outcome, rebinding ProvinceDL and resetting which button shows.
			// After a success this is the second call.
			LoginFlag();
		}

		private void ModBt_Click(object sender, System.EventArgs e)
		{
			// An empty session user name is treated as an expired login, and the else branch asks
			// the user to sign in again.
			if(Session["UserName"].ToString()!="")
			{
				SqlCommand myCommand=new SqlCommand("KL_Register",Conn1);
			
				myCommand.CommandType=CommandType.StoredProcedure;
				myCommand.Parameters.Add(new SqlParameter("@iFlag",SqlDbType.Int,255));
				myCommand.Parameters.Add(new SqlParameter("@sName",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sProvince",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sGender",SqlDbType.VarChar,255));			
				myCommand.Parameters.Add(new SqlParameter("@sBirth",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sAddress",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@iPostCode",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sUserName",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sEmail",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sPwd",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sPwdTemp",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sQuestion",SqlDbType.VarChar,255));
				myCommand.Parameters.Add(new SqlParameter("@sAnswer",SqlDbType.VarChar,255));
				// @iResult is declared as output through the full constructor, but its value is
				// not read in this method.
				myCommand.Parameters.Add(new SqlParameter("@iResult",SqlDbType.Int,255,ParameterDirection.Output,false,0,0,
					string.Empty,DataRowVersion.Default,null));

				myCommand.Parameters["@iFlag"].Value=1;
				myCommand.Parameters["@sName"].Value=NameTB.Text;
				myCommand.Parameters["@sProvince"].Value=ProvinceDL.Value;

				if(Gender1CB.Checked)			
					myCommand.Parameters["@sGender"].Value=1;			
				else			
					myCommand.Parameters["@sGender"].Value=0;

				myCommand.Parameters["@sBirth"].Value=BirthDayTB.Text;
				myCommand.Parameters["@sAddress"].Value=AddressTB.Text;
				myCommand.Parameters["@iPostCode"].Value=ZipTB.Text;
				// The user name comes from the session, not from UserNameTB, so the update always
				// targets the logged-in account.
				myCommand.Parameters["@sUserName"].Value=Session["UserName"].ToString();
				myCommand.Parameters["@sEmail"].Value=EmailTB.Text;
				myCommand.Parameters["@sPwd"].Value=PwdTB.Text;
				myCommand.Parameters["@sPwdTemp"].Value=PwdTB.Text;
				myCommand.Parameters["@sQuestion"].Value=SecurityTB.Text;
				myCommand.Parameters["@sAnswer"].Value=SecurityAnswerTB.Text;
			
				myCommand.Connection.Open();
				try
				{
					myCommand.ExecuteNonQuery();
					// The session password is updated, because ReadUserInfo matches on Pwd and
					// would find no row with the old one.
					Session["Pwd"]=PwdTB.Text;
					RegErrorLB.Text="[修改成功！]";	
					RegErrorLB.Style["color"]="white";
				}
				catch(SqlException SqlErr)
				{
					RegErrorLB.Text="["+SqlErr.ToString()+"]";	
					RegErrorLB.Style["color"]="white";
				}
				myCommand.Connection.Close();
			}
			else
			{
				RegErrorLB.Text="[超时已过期，请重新登陆！]";	
				RegErrorLB.Style["color"]="white";
			}
		}

		/// <summary>
		/// Sends the browser to the registration page, then ends the current response.
		/// </summary>
		private void LoginRegBt_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("/UserCenter/Register.aspx");
			Response.End();
		}

	}
}
