using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace BBSv1.Tests
{
	/// <summary>The forum used through its pages, as a user does it, then the rules that this rests on.</summary>
	[Collection("site")]
	public class ForumTests
	{
		readonly Site site;

		public ForumTests(Site site)
		{
			this.site=site;
		}

		static string Name(string prefix)
		{
			// The first eight hex digits of a new Guid keep names unique across runs on the same
			// data file; Name("u") gives something like "u3f2a9c1e".
			return prefix+Guid.NewGuid().ToString("N").Substring(0,8);
		}

		string NewUser(string prefix="u")
		{
			string user=Name(prefix);
			// Password 'pw' and UserPower 0 make an ordinary user, whom tests log in as with
			// (user,"pw").
			site.Sql("INSERT INTO KL_BBS_UserInfo(UserName,Pwd,UserPower) VALUES(@p0,'pw',0)",user);
			return user;
		}

		int NewBoard(string type,string exp,string owner,int alive)
		{
			// Both the new category and the new board take the current maximum ID plus one, and
			// the board's owner is looked up by user name. The final SELECT @b returns the board
			// ID. The arguments fill @p0 with type, @p1 with exp, @p2 with alive and @p3 with
			// owner, which is why they are passed in a different order from the method's
			// parameters.
			return Convert.ToInt32(site.Sql("DECLARE @t int SELECT @t=max(ID)+1 FROM KL_BBS_BoardType"
				+" INSERT INTO KL_BBS_BoardType(ID,BoardType,BoardAlive) VALUES(@t,@p0,@p2)"
				+" DECLARE @b int SELECT @b=max(BoardID)+1 FROM KL_BBS_Board DECLARE @o int SELECT @o=Id FROM KL_BBS_UserInfo WHERE UserName=@p3"
				+" INSERT INTO KL_BBS_Board(BoardID,BoardType,BoardExp,BoardOwn) VALUES(@b,@t,@p1,@o) SELECT @b",type,exp,alive,owner));
		}

		int NewTopic(int board,string title,int parent=0)
		{
			// Posts through the site's own procedure as admin; parent 0 makes a new topic, any
			// other value a reply to that article. The new ID is read back as the highest
			// ArticleID, which holds only because tests in the collection never insert at the same
			// time.
			return Convert.ToInt32(site.Sql("EXEC KL_House_Article_new @p0,@p1,'admin',@p2,'内容','127.0.0.1',1,0 SELECT max(ArticleID) FROM KL_BBS_Article",board,parent,title));
		}

		static string[] RegForm(string user,string name,string button,string text,string pwd="pw")
		{
			// Field and value pairs for the registration form. The last pair names the button
			// pressed: RegBt registers and ModBt saves changes. Gender2CB and province 3 are
			// checked later as Sex=0 and Province='3'.
			return new[]{"NameTB",name,"Gender","Gender2CB","ProvinceDL","3","BirthDayTB","1990-05-06","AddressTB","北京路1号","ZipTB","100000",
				"UserNameTB",user,"EmailTB","u@example.com","PwdTB",pwd,"PwdRepeatTB",pwd,"SecurityTB","q","SecurityAnswerTB","a",button,text};
		}

		[Fact]
		public void EnterForum()
		{
			Browser b=new Browser();
			// The frameset pages must pass the board ID on to the frames they load; NavUrl picks
			// the page that main.aspx shows.
			b.Get("BBS.aspx?boardid=3");
			Assert.Contains("src=\"Title.aspx\"",b.Page);
			Assert.Contains("src=\"main.aspx?BoardID=3\"",b.Page);
			b.Get("main.aspx?boardid=3");
			Assert.Contains("src=\"Menu.aspx\"",b.Page);
			Assert.Contains("src=\"ListArticle.aspx?BoardID=3\"",b.Page);
			Assert.Contains("src=\"Register.aspx\"",b.Get("main.aspx?NavUrl=Register.aspx"));
			b.Get("Title.aspx");
			foreach(string link in new[]{"BBS.aspx\"","Login.aspx","Register.aspx","BBS.aspx?Login=1","ManageForum.aspx","ManageForums.aspx"})
				Assert.Contains("href=\""+link,b.Page);
		}

		[Fact]
		public void LogOut()
		{
			Browser b=new Browser();
			b.Login("admin","admin");
			b.Get("ManageForum.aspx");
			// While admin is logged in, the management page opens without a redirect.
			// BBS.aspx?Login=1 logs out and sends the browser to BBS.aspx, and after that the same
			// page redirects to the login page.
			Assert.Empty(b.Redirects);
			b.Get("BBS.aspx?Login=1");
			Assert.EndsWith("/BBS.aspx",b.Redirects.Single());
			b.Get("ManageForum.aspx");
			Assert.Contains("/Login.aspx?",b.Redirects.Single());
		}

		[Fact]
		public void MenuListsAliveCategoriesWithLiveBoards()
		{
			string alive=Name("分区"),dead=Name("关闭");
			// The apostrophe in the board name must come out as \' inside the generated script.
			// The closed category, with alive set to 0, must not appear at all.
			int board=NewBoard(alive,"版面'一","admin",1);
			NewBoard(dead,"看不到","admin",0);
			string page=new Browser().Get("Menu.aspx");
			Assert.Contains("var outlookbar=",page);
			Assert.Contains("t=outlookbar.addtitle('"+alive+"')\noutlookbar.additem('版面\\'一',t,"+board+")",page);
			Assert.DoesNotContain(dead,page);
		}

		[Fact]
		public void ReadBoard()
		{
			string page=new Browser().Get("ListArticle.aspx?BoardID=1");
			Assert.Contains("<td>技术支持</td><td>admin  </td>",page);
			Assert.Matches("欢迎使用 www.bbsvendor.example 开发的BBSVer1.0系统！</td><td>admin</td><td>\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d</td><td>\\d+字节</td>",page);
			Assert.Contains("[页码:1/1]",page);
			// The link to the management page carries the return address URL-encoded in TarUrl.
			Assert.Contains("href=\"/ListArticleOP.aspx?BoardID=1&TarUrl=%2fListArticle.aspx%3fBoardID%3d1\"",page);
		}

		[Fact]
		public void LogIn()
		{
			Browser b=new Browser();
			b.Login("admin","admin","?TarUrl=/ManageForum.aspx");
			Assert.EndsWith("/ManageForum.aspx",b.Redirects.Single());
			Assert.Contains("id=\"dgBoardType\"",b.Page);
		}

		[Fact]
		public void LoginMessagesAndLocalTargetOnly()
		{
			Browser b=new Browser();
			Assert.Contains("操作结果 [请输入用户名和密码！]",b.Login("",""));
			Assert.Contains("操作结果 [不存在用户名:nobody]",b.Login("nobody","x"));
			Assert.Contains("操作结果 [用户名和密码不符！]",b.Login("admin","wrong"));
			// Absolute and protocol-relative targets must not be followed: the login still
			// succeeds, but no redirect is made.
			foreach(string target in new[]{"http://example.com/","//example.com/"})
			{
				Assert.Contains("操作结果 [欢迎admin光临！]",b.Login("admin","admin","?TarUrl="+WebUtility.UrlEncode(target)));
				Assert.Empty(b.Redirects);
			}
		}

		[Fact]
		public void RegisterAndTakenName()
		{
			string user=Name("r");
			Browser b=new Browser();
			Assert.Contains("<option value=\"1\">北京</option>",b.Get("Register.aspx"));
			Assert.Contains("[注册成功，欢迎你加入！]",b.Post("Register.aspx",RegForm(user,"张三","RegBt","注册")));
			// After a successful registration, the register button is hidden.
			Assert.Matches("id=\"RegBt\" style=\"Display:none;",b.Page);
			Assert.Equal(1,Convert.ToInt32(site.Sql("SELECT COUNT(*) FROM KL_BBS_UserInfo WHERE UserName=@p0 AND Name=@p1 AND Sex=0 AND Province='3'",user,"张三")));
			Browser other=new Browser();
			other.Get("Register.aspx");
			Assert.Contains("[用户名已存在，请重新选择用户名！]",other.Post("Register.aspx",RegForm(user,"李四","RegBt","注册")));
		}

		[Fact]
		public void EditProfile()
		{
			string user=Name("p");
			Browser b=new Browser();
			b.Get("Register.aspx");
			b.Post("Register.aspx",RegForm(user,"张三","RegBt","注册"));
			b.Get("Register.aspx");
			Assert.Equal("张三",b.Value("NameTB"));
			Assert.Equal("1990-05-06",b.Value("BirthDayTB"));
			Assert.Contains("<option selected=\"selected\" value=\"3\">上海</option>",b.Page);
			Assert.Matches("id=\"Gender2CB\"[^>]*checked",b.Page);
			// The stored password must never be written back into the form.
			Assert.DoesNotContain("value=\"pw\"",b.Page);
			// Changes both the name and the password in one post; afterwards the name must read
			// back as changed and the user name as unchanged.
			Assert.Contains("[修改成功！]",b.Post("Register.aspx",RegForm(user,"李四","ModBt","修改","pw2")));
			b.Get("Register.aspx");
			Assert.Equal("李四",b.Value("NameTB"));
			Assert.Equal(user,b.Value("UserNameTB"));
		}

		[Fact]
		public void ManageCategories()
		{
			string name=Name("分区"),renamed=Name("改名");
			Browser b=new Browser();
			b.Login("admin","admin","?TarUrl=/ManageForum.aspx");
			b.Post("ManageForum.aspx","tbBoardType",name,"Button1","添加");
			b.Show("ManageForum.aspx",">"+name+"</span>");
			Assert.Contains("你输入的数据已经存在！",b.Post("ManageForum.aspx","tbBoardType",name,"Button1","添加"));
			b.Click("ManageForum.aspx",name,"编辑");
			Assert.Equal(name,b.Value("Edit_BoardType"));
			b.Click("ManageForum.aspx",name,"取消");
			Assert.Null(b.Value("Edit_BoardType"));
			b.Click("ManageForum.aspx",name,"编辑");
			// Renames the category and ticks its alive box; the database must then show BoardAlive
			// 1 under the new name.
			b.Click("ManageForum.aspx",name,"更新",b.Field("Edit_BoardType"),renamed,b.Field("Edit_BoardAlive"),"on");
			Assert.Equal(1,Convert.ToInt32(site.Sql("SELECT BoardAlive FROM KL_BBS_BoardType WHERE BoardType=@p0",renamed)));
			b.Click("ManageForum.aspx",renamed,"删除");
			Assert.DoesNotContain(renamed,b.Page);
			Assert.Equal(0,Convert.ToInt32(site.Sql("SELECT COUNT(*) FROM KL_BBS_BoardType WHERE BoardType=@p0",renamed)));
		}

		[Fact]
		public void CategoriesSortAndPage()
		{
			for(int i=0;i<10;i++)
				NewBoard(Name("c"),"版面","admin",1);
			Browser b=new Browser();
			b.Login("admin","admin","?TarUrl=/ManageForum.aspx");
			// The vendor category lists first by default. Clicking the 分区名称 header sorts by name,
			// so the first row must equal MIN(BoardType). The ten added categories make the list
			// run past one page, and the second page, reached with &gt;, must not show the vendor
			// row.
			Assert.Equal("www.bbsvendor.example",FirstCategory(b.Page));
			Assert.Equal(site.Sql("SELECT MIN(BoardType) FROM KL_BBS_BoardType"),FirstCategory(b.Click("ManageForum.aspx","编号","分区名称")));
			b.Click("ManageForum.aspx","&gt;","&gt;");
			Assert.NotEqual("",FirstCategory(b.Page));
			Assert.DoesNotContain("www.bbsvendor.example",b.Page);
		}

		static string FirstCategory(string page)
		{
			return Regex.Match(page,"Show_BoardType_0\">([^<]*)<").Groups[1].Value;
		}

		[Fact]
		public void ManageBoards()
		{
			string type=Name("分区"),exp=Name("版面"),renamed=Name("改名"),owner=NewUser();
			site.Sql("DECLARE @t int SELECT @t=max(ID)+1 FROM KL_BBS_BoardType INSERT INTO KL_BBS_BoardType(ID,BoardType,BoardAlive) VALUES(@t,@p0,1)",type);
			Browser b=new Browser();
			b.Login("admin","admin","?TarUrl=/ManageForums.aspx");
			b.Post("ManageForums.aspx","Add_BoardType",type,"tbBoardExp",exp,"Add_UserName",owner,"Button1","添加");
			b.Show("ManageForums.aspx",">"+exp+"</span>");
			b.Click("ManageForums.aspx",exp,"编辑");
			Assert.Equal(exp,b.Value("tbBoardExp"));
			Assert.Contains("<option selected=\"selected\" value=\""+owner+"\">",b.Page);
			Assert.Contains("<option selected=\"selected\" value=\""+type+"\">",b.Page);
			b.Click("ManageForums.aspx",exp,"取消");
			Assert.Null(b.Value("Edit_BoardExp"));
			b.Click("ManageForums.aspx",exp,"编辑");
			// Posting "1" as Edit_UserName must store BoardOwn 1, and BoardLive must read 0
			// afterwards.
			b.Click("ManageForums.aspx",exp,"更新",b.Field("Edit_BoardExp"),renamed,b.Field("Edit_UserName"),"1");
			Assert.Equal(1,Convert.ToInt32(site.Sql("SELECT BoardOwn FROM KL_BBS_Board WHERE BoardExp=@p0",renamed)));
			Assert.Equal(0,Convert.ToInt32(site.Sql("SELECT BoardLive FROM KL_BBS_Board WHERE BoardExp=@p0",renamed)));
			b.Click("ManageForums.aspx",renamed,"删除");
			Assert.Equal(0,Convert.ToInt32(site.Sql("SELECT COUNT(*) FROM KL_BBS_Board WHERE BoardExp=@p0",renamed)));
		}

		[Fact]
		public void ManageBoardTopicsAsOwnerOfThatBoardOnly()
		{
			string owner=NewUser("Owner");
			int board=NewBoard(Name("分区"),Name("版面"),owner,1);
			int topic=NewTopic(board,"主题一");
			Browser b=new Browser();
			b.Login(owner,"pw");
			b.Get("ListArticle.aspx?BoardID="+board);
			// The 管理本版 link appears for the board's owner; its href is HTML-encoded, so it is
			// decoded before the request.
			b.Get(WebUtility.HtmlDecode(Regex.Match(b.Page,"href=\"([^\"]*)\">管理本版").Groups[1].Value));
			Assert.Empty(b.Redirects);
			Assert.Contains("ArticleOP.aspx?ArticleId="+topic+"&amp;OP=0",b.Page);
			Assert.Contains("ArticleOP.aspx?ArticleId="+topic+"&amp;OP=2",b.Page);
			Assert.Contains("href=\"/ListArticle.aspx?BoardID="+board+"\">返回版面",b.Page);
			// Owning one board gives no right to manage another: board 1 sends the owner to log
			// in.
			b.Get("ListArticleOP.aspx?BoardID=1");
			Assert.Contains("/Login.aspx?&TarUrl=",b.Redirects.Single());
		}

		[Fact]
		public void TopicOperations()
		{
			int board=NewBoard(Name("分区"),Name("版面"),"admin",1);
			int topic=NewTopic(board,"热门主题");
			NewTopic(board,"回复",topic);
			string op="ArticleOP.aspx?ArticleId="+topic+"&OP=";
			Browser b=new Browser();
			b.Login("admin","admin");
			// OP=0 toggles the hot mark: the first call adds the cool.gif icon and the second
			// removes it. OP=5 is rejected, OP=1 must leave no bold text, and OP=2 deletes the
			// topic together with its reply.
			Assert.Contains("操作成功！",b.Get(op+"0"));
			Assert.Contains("<img src='images/cool.gif' border=0>热门主题",b.Get("ListArticle.aspx?BoardID="+board));
			b.Get(op+"0");
			Assert.DoesNotContain("cool.gif",b.Get("ListArticle.aspx?BoardID="+board));
			Assert.Contains("输入错误！",b.Get(op+"5"));
			Assert.DoesNotContain("<b>",b.Get(op+"1"));
			Browser other=new Browser();
			other.Login(NewUser(),"pw");
			// A user who is neither the admin nor the board's owner is refused.
			Assert.Contains("对不起，你没有权限操作！",other.Get(op+"0"));
			Assert.Contains("操作成功！",b.Get(op+"2"));
			Assert.Equal(0,Convert.ToInt32(site.Sql("SELECT COUNT(*) FROM KL_BBS_Article WHERE ArticleID=@p0 OR ParentID=@p0",topic)));
		}

		[Fact]
		public void FirstRunAddsVendorDataOnce()
		{
			DbConn.myConn conn=new DbConn.myConn();
			// An empty description gives no connection. A real one comes back closed, after the
			// first page request has run the first-time setup.
			Assert.Null(conn.GetConn(""));
			new Browser().Get("BBS.aspx");
			Assert.Equal(ConnectionState.Closed,conn.GetConn(site.ConnDes).State);
			// The second GetConn call must not add the vendor rows again; the counts of exactly 1
			// check this.
			conn.GetConn(site.ConnDes);
			foreach(string count in new[]{"KL_BBS_BoardType WHERE BoardType='www.bbsvendor.example'","KL_BBS_Board WHERE BoardExp='技术支持'",
				"KL_BBS_Article WHERE UserName='admin' AND ParentID=0 AND BoardId=1"})
				Assert.Equal(1,Convert.ToInt32(site.Sql("SELECT COUNT(*) FROM "+count)));
		}

		[Fact]
		public void OnlyAdministratorManagesAndReturnsAfterLogin()
		{
			Browser b=new Browser();
			b.Get("ListArticleOP.aspx?BoardID=1");
			Assert.Contains("/Login.aspx?&TarUrl=",b.Redirects.Single());
			b.Login(NewUser(),"pw");
			b.Get("ManageForums.aspx");
			Assert.Contains("/Login.aspx?&TarUrl=",b.Redirects.Single());
			b.Get("ManageForum.aspx");
			string login=b.Redirects.Single();
			Assert.Contains("/Login.aspx?&TarUrl=",login);
			// Logging in with the query string from the redirect carries TarUrl through, so the
			// admin lands back on ManageForum.aspx.
			b.Login("admin","admin",login.Substring(login.IndexOf('?')));
			Assert.Contains("/ManageForum.aspx",b.Redirects.Single());
			Assert.Contains("id=\"dgBoardType\"",b.Page);
		}

		[Fact]
		public void PagingOnBothListPages()
		{
			int board=NewBoard(Name("分区"),Name("版面"),"admin",1);
			Assert.Contains("[页码:1/1]",new Browser().Get("ListArticle.aspx?BoardID="+board));
			// 45 topics at 20 a page make three pages of 20, 20 and 5. Newest topics come first,
			// so 主题45 precedes 主题44 and page 3 holds 主题1.
			for(int i=1;i<=45;i++)
				NewTopic(board,"主题"+i);
			Browser b=new Browser();
			b.Login("admin","admin");
			string page=b.Get("ListArticle.aspx?BoardID="+board);
			Assert.Contains("[页码:1/3]",page);
			Assert.Equal(20,Regex.Matches(page,">主题\\d+</td>").Count);
			Assert.True(page.IndexOf(">主题45<")>0&&page.IndexOf(">主题45<")<page.IndexOf(">主题44<"));
			Assert.Contains("<a href='/ListArticle.aspx?BoardID="+board+"&Page=2'>下一页",page);
			page=b.Get("ListArticle.aspx?BoardID="+board+"&Page=3");
			Assert.Equal(5,Regex.Matches(page,">主题\\d+</td>").Count);
			Assert.Contains(">主题1</td>",page);
			page=b.Get("ListArticleOP.aspx?BoardID="+board+"&Page=2");
			Assert.Contains("[页码:2/3]",page);
			// The operations list must keep its own address in all five paging links; links[3]
			// leads to page 3.
			MatchCollection links=Regex.Matches(page,"href='([^']*Page=[^']*)'");
			Assert.Equal(5,links.Count);
			foreach(Match m in links)
				Assert.StartsWith("/ListArticleOP.aspx?BoardID="+board+"&Page=",m.Groups[1].Value);
			Assert.Contains("[页码:3/3]",b.Get(links[3].Groups[1].Value));
			Assert.Contains("ArticleOP.aspx?ArticleId=",b.Page);
		}
	}
}
