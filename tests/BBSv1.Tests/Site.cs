using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace BBSv1.Tests
{
	/// <summary>The site, started with the README's start command on a new data file, and stopped after the tests.</summary>
	public class Site : IDisposable
	{
		public const string Url="http://127.0.0.1:8080/";
		public static readonly string Root=FindRoot(AppDomain.CurrentDomain.BaseDirectory);
		public readonly string ConnDes;
		readonly Process start;
		readonly string dir;

		public Site()
		{
			dir=Path.Combine(Path.GetTempPath(),"bbsv1-tests-"+Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			start=new Process{StartInfo=new ProcessStartInfo("bash","\""+Path.Combine(Root,"start.sh")+"\" \""+Path.Combine(dir,"bbs.db")+"\"")
				{UseShellExecute=false,RedirectStandardOutput=true}};
			ManualResetEvent up=new ManualResetEvent(false);
			start.OutputDataReceived+=(s,e)=>{ if(e.Data==null||e.Data.Contains(Url)) up.Set(); };
			start.Start();
			start.BeginOutputReadLine();
			if(!up.WaitOne(120000)||start.HasExited)
			{
				Dispose();
				throw new Exception("the site did not start");
			}
			ConnDes=XDocument.Load(Path.Combine(Root,"BBSv1","Web.config")).Descendants("add")
				.First(e=>(string)e.Attribute("key")=="ConnDes").Attribute("value").Value;
			// A user entering the forum: the menu's first page view adds the vendor's category, board and topic.
			new Browser().Get("Menu.aspx");
		}

		static string FindRoot(string d)
		{
			while(!File.Exists(Path.Combine(d,"start.sh")))
				d=Path.GetDirectoryName(d.TrimEnd('/'));
			return d;
		}

		/// <summary>Runs T-SQL straight on the database, as a DBA would, to set up or look at data.</summary>
		public object Sql(string sql,params object[] values)
		{
			using(SqlConnection conn=new SqlConnection(ConnDes))
			using(SqlCommand cmd=new SqlCommand(sql,conn))
			{
				for(int i=0;i<values.Length;i++)
					cmd.Parameters.AddWithValue("@p"+i,values[i]);
				conn.Open();
				return cmd.ExecuteScalar();
			}
		}

		public void Dispose()
		{
			if(!start.HasExited)
			{
				Process.Start("kill","-TERM "+start.Id).WaitForExit();
				start.WaitForExit(30000);
			}
			Directory.Delete(dir,true);
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<Site> {}

	/// <summary>A browser: keeps its cookies, follows redirects and posts forms with the page's hidden fields.</summary>
	public class Browser
	{
		readonly HttpClient http=new HttpClient(new HttpClientHandler{CookieContainer=new CookieContainer(),AllowAutoRedirect=false})
			{BaseAddress=new Uri(Site.Url)};
		public readonly List<string> Redirects=new List<string>();
		public string Page;

		public string Get(string url)
		{
			return Send(url,null);
		}

		/// <summary>Posts the form of the current page back to url with the given name, value pairs.</summary>
		public string Post(string url,params string[] fields)
		{
			Dictionary<string,string> form=new Dictionary<string,string>();
			foreach(Match m in Regex.Matches(Page,"<input[^>]*type=\"hidden\"[^>]*>"))
				form[Attr(m.Value,"name")]=WebUtility.HtmlDecode(Attr(m.Value,"value"));
			for(int i=0;i<fields.Length;i+=2)
				form[fields[i]]=fields[i+1];
			return Send(url,new FormUrlEncodedContent(form));
		}

		/// <summary>Clicks a grid's link (编辑, 删除, 更新, a sort header, a page number) in the first row that holds rowText.</summary>
		public string Click(string url,string rowText,string link,params string[] fields)
		{
			string row=Regex.Split(Page,"<tr").First(r=>r.Contains(rowText));
			string target=Regex.Match(row,"__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\"[^>]*>"+Regex.Escape(link)+"<").Groups[1].Value;
			Assert.NotEqual("",target);
			return Post(url,new[]{"__EVENTTARGET",target}.Concat(fields).ToArray());
		}

		/// <summary>Pages a grid forward until its page shows text.</summary>
		public string Show(string url,string text)
		{
			while(!Page.Contains(text))
				Click(url,"&gt;","&gt;");
			return Page;
		}

		public string Login(string user,string pwd,string tarUrl="")
		{
			Get("Login.aspx"+tarUrl);
			return Post("Login.aspx"+tarUrl,"tbUserName",user,"tbPwd",pwd,"ImageButton1.x","5","ImageButton1.y","5");
		}

		/// <summary>The value of a text box whose id ends with id.</summary>
		public string Value(string id)
		{
			Match m=Regex.Match(Page,"<input[^>]*id=\"[^\"]*"+id+"(_\\d+)?\"[^>]*>");
			return m.Success?WebUtility.HtmlDecode(Attr(m.Value,"value")):null;
		}

		/// <summary>The posted name of the field whose name ends with $id, such as a grid row's edit box.</summary>
		public string Field(string id)
		{
			return Regex.Match(Page,"name=\"([^\"]*\\$"+id+")\"").Groups[1].Value;
		}

		static string Attr(string tag,string name)
		{
			return Regex.Match(tag,name+"=\"([^\"]*)\"").Groups[1].Value;
		}

		string Send(string url,HttpContent form)
		{
			Redirects.Clear();
			for(int i=0;;i++)
			{
				HttpResponseMessage r=form==null?http.GetAsync(url).Result:http.PostAsync(url,form).Result;
				Page=System.Text.Encoding.UTF8.GetString(r.Content.ReadAsByteArrayAsync().Result);
				if((int)r.StatusCode!=302||i==5)
				{
					Assert.True(r.IsSuccessStatusCode,url+": "+(int)r.StatusCode+"\n"+Page);
					return Page;
				}
				url=r.Headers.Location.OriginalString;
				Redirects.Add(url);
				form=null;
			}
		}
	}
}
