/*
 * Carries out one moderation action on a single article, chosen by the query string, for a user
 * who either has UserPower 1 or owns the article's board. On the first load, Page_Load reads
 * ArticleId and OP through JudgeIntInput. It then checks permission with GetUserPower and
 * GetValueFromTable, and either toggles the article's Essential flag or runs the delete procedure.
 * The outcome is left as an HTML snippet in iResult for the page markup to show. Each database
 * call opens and closes the shared Conn1 around its own work, so the calls run strictly one after
 * another.
 */
namespace BBSv1 {
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

public class ArticleOP : System.Web.UI.Page
{
	/// <summary>
	/// HTML message for the markup; stays null on a postback because Page_Load does nothing then.
	/// </summary>
	public string iResult;
	protected SqlConnection Conn1;

	private void Page_Load(object sender, System.EventArgs e)
	{
         // Session["ConnDes"] is seeded by Global.Session_Start; ToString throws if that entry is
         // null.
         Conn1=oConn.GetConn(Session["ConnDes"].ToString());

		// 在此处放置用户代码以初始化页面
		if(!Page.IsPostBack)
		{
			// A missing, non-numeric or negative value becomes 0, so a request without OP takes
			// case 0 and toggles the flag.
			int iArticleId=JudgeIntInput("ArticleId");
			int iType=JudgeIntInput("OP");
			// Only an int is concatenated into the SQL; the joins lead from the article to its
			// board and on to the user named in BoardOwn.
			string TempBoardOwner=
				"SELECT KL_BBS_UserInfo.UserName "
				+"FROM KL_BBS_Board INNER JOIN "
				+"      KL_BBS_UserInfo ON KL_BBS_Board.BoardOwn = KL_BBS_UserInfo.Id INNER JOIN "
				+"      KL_BBS_Article ON KL_BBS_Board.BoardID = KL_BBS_Article.BoardId "
				+"WHERE (KL_BBS_Article.ArticleID = "+iArticleId+")";
			// Allowed when the user's power is 1 or the board owner's name equals the session user
			// name after trimming; the match is case-sensitive here. If no owner row exists,
			// GetValueFromTable returns null, the ?. yields null, and the comparison is false.
			if((GetUserPower(Session["UserName"].ToString())==1)||(GetValueFromTable(TempBoardOwner,"UserName")?.Trim()==Session["UserName"].ToString().Trim()))
			{
				switch(iType)
				{
					case 0:
						// The batch flips the flag: 0 becomes 1, 1 becomes 0, and any other value,
						// including NULL, becomes 1.
						SqlCommand Cmd0=new SqlCommand("Declare @Essential int select @Essential=Essential from KL_BBS_Article where ArticleId=@ArticleId if @Essential=0 select @Essential=1 else if @Essential=1 select @Essential=0 else select @Essential=1 Update KL_BBS_Article set Essential=@Essential where ArticleID=@ArticleId",Conn1);
						Cmd0.Parameters.Add("@ArticleId",SqlDbType.Int,255);
						Cmd0.Parameters["@ArticleId"].Value=iArticleId;
						// Open sits outside the try, so only errors raised while executing are
						// turned into the message.
						Cmd0.Connection.Open();
						try
						{
							Cmd0.ExecuteNonQuery();
							iResult="<font color=red><b>操作成功！</b></font>";
						}
						catch(SqlException myException)
						{
							iResult="<font color=red><b>"+myException.Message+"</b></font>";
						}
						Cmd0.Connection.Close();
						break;
					// OP 1 performs no action and shows an empty message.
					case 1:
						iResult="";
						break;
					case 2:
						// Deletion is left to the stored procedure KL_BBS_DelArticle, which takes
						// the article id as @iArticleId.
						SqlCommand Cmd2=new SqlCommand("KL_BBS_DelArticle",Conn1);
						Cmd2.CommandType=CommandType.StoredProcedure;
						Cmd2.Parameters.Add("@iArticleId",SqlDbType.Int,255);
						Cmd2.Parameters["@iArticleId"].Value=iArticleId;
						Cmd2.Connection.Open();
						try
						{
							Cmd2.ExecuteNonQuery();
							iResult="<font color=red><b>操作成功！</b></font>";
						}
						catch(SqlException myException)
						{
							iResult="<font color=red><b>"+myException.Message+"</b></font>";
						}
						
						Cmd2.Connection.Close();
						break;
					// Reached for any OP above 2; negative values were already mapped to 0.
					default:
						iResult="<font color=red><b>输入错误！</b></font>";
						break;
				}
			}
			else
			{
				iResult="<font color=red><b>对不起，你没有权限操作！</b></font>";
			}
		}
	}
	/// <summary>
	/// Returns the named query-string value as an int when it parses and is 0 or more, otherwise 0;
	/// for example "7" gives 7, while "-3" and "abc" both give 0.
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
	/// Reads UserPower into an output parameter; an unknown user name leaves it null, which the
	/// batch sets to 0. A SQL error is written to the response and also yields 0.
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
    
	/// <summary>
	/// SqlDataAdapter.Fill opens Conn1 when it is closed and returns it to that state, so Conn1
	/// must not be held open by another call at the same time.
	/// </summary>
	public string GetValueFromTable(string SQL,string TarCol)
	{
		//生成查询的DataSet,从第一行指定列获取值，返回指定值；没有行时返回null
		SqlDataAdapter MyCommand = new SqlDataAdapter(SQL, Conn1);
		DataSet MyDataSet = new DataSet();
		MyCommand.Fill(MyDataSet,"Value");
		if(MyDataSet.Tables["Value"].Rows.Count==0)
			return null;
		// Only the first row is read; a DBNull cell becomes an empty string through ToString.
		return MyDataSet.Tables["Value"].Rows[0][TarCol].ToString();
	}

    /// <summary>
    /// The field initializer runs before Page_Load, so GetConn is available there.
    /// </summary>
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
}
}
