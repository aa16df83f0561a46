// Stand-in for Microsoft SQL Server: the T-SQL interpreter. It walks the statements of a batch
// or procedure and sends each plain statement, translated where SQLite differs, to SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace SqlServer
{
	class Executor
	{
		static readonly HashSet<string> Starts=new HashSet<string>{"SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","IF","ELSE",
			"BEGIN","END","COMMIT","ROLLBACK","EXEC","EXECUTE","CREATE"};
		Engine engine;
		List<Tok> toks;
		Dictionary<string,Var> vars;
		TokenWriter w;
		bool inProc;
		int error;
		public string Source;

		public Executor(Engine engine,List<Tok> toks,Dictionary<string,Var> vars,TokenWriter w,bool inProc)
		{
			this.engine=engine;
			this.toks=toks;
			this.vars=vars;
			this.w=w;
			this.inProc=inProc;
		}

		public static string ParamName(string name)
		{
			return "@"+name.TrimStart('@').ToLowerInvariant();
		}

		public static List<Tok> Lex(string s)
		{
			List<Tok> r=new List<Tok>();
			int i=0;
			while(i<s.Length)
			{
				char c=s[i];
				char next=i+1<s.Length?s[i+1]:'\0';
				if(char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}
				if(c=='-'&&next=='-')
				{
					while(i<s.Length&&s[i]!='\n')
						i++;
					continue;
				}
				if((c=='N'||c=='n')&&next=='\'')
					c=s[++i];
				int st=i;
				char kind='p';
				if(c=='\'')
				{
					for(i++;i<s.Length;i++)
						if(s[i]=='\'')
						{
							if(i+1<s.Length&&s[i+1]=='\'')
								i++;
							else
								break;
						}
					i++;
					kind='s';
				}
				else if(c=='@'||c=='_'||c=='#'||char.IsLetter(c))
				{
					for(i++;i<s.Length&&(char.IsLetterOrDigit(s[i])||s[i]=='_'||s[i]=='@'||s[i]=='#'||s[i]=='$');i++);
					kind=c=='@'?'v':'w';
				}
				else if(char.IsDigit(c))
				{
					for(i++;i<s.Length&&(char.IsDigit(s[i])||s[i]=='.');i++);
					kind='n';
				}
				else if("<> <= >= !=".Contains(c.ToString()+next)&&next!=' ')
					i+=2;
				else
					i++;
				string t=s.Substring(st,Math.Min(i,s.Length)-st);
				r.Add(new Tok{K=kind,T=t,U=kind=='s'?t:t.ToUpperInvariant()});
			}
			return r;
		}

		/// <summary>Runs the wrapped work; an error goes to the client as SQL Server's error token.</summary>
		public void Guarded(Action work)
		{
			try
			{
				work();
			}
			catch(TSqlException e)
			{
				w.Error(e.Number,e.Message);
			}
			catch(SqliteException e)
			{
				w.Error(Number(e),e.Message);
			}
			catch(Exception e)
			{
				// Any other failure becomes error 50000 here, where SQL Server would report its
				// own number for that kind of error.
				w.Error(50000,e.Message);
			}
		}

		static int Number(SqliteException e)
		{
			string m=e.Message;
			if(m.Contains("UNIQUE")||m.Contains("PRIMARY KEY"))
				return 2627;
			if(m.Contains("FOREIGN KEY"))
				return 547;
			if(m.Contains("NOT NULL"))
				return 515;
			if(m.Contains("syntax error"))
				return 102;
			return 50000;
		}

		public void RunBatch()
		{
			if(toks.Count==0)
				return;
			if(toks[0].U=="CREATE")
			{
				Create();
				return;
			}
			int i=0;
			if(toks[0].K=='w'&&!Starts.Contains(toks[0].U))
				i=CallStmt(0,true);
			RunStatements(i);
		}

		void RunStatements(int i)
		{
			while(i<toks.Count)
				i=Stmt(i,true);
		}

		void Create()
		{
			string what=toks[1].U;
			if(what=="PROC"||what=="PROCEDURE")
			{
				engine.StoreProcedure(toks[2].T,Source);
			}
			else
				engine.NonQuery(Translate(0,toks.Count));
		}

		/// <summary>The first token from a to b, outside parentheses, that is one of stops; b if none is.</summary>
		int Until(int a,int b,params string[] stops)
		{
			for(int depth=0;a<b;a++)
			{
				string u=toks[a].U;
				if(u=="(")
					depth++;
				else if(u==")")
					depth--;
				else if(depth==0&&Array.IndexOf(stops,u)>=0)
					break;
			}
			return a;
		}

		/// <summary>Runs (or, with run false, only steps over) the statement at i; returns where the next begins.</summary>
		int Stmt(int i,bool run)
		{
			string u=toks[i].U;
			int e;
			switch(u)
			{
				case ";":
					return i+1;
				case "IF":
				{
					e=EndOf(i+1,false);
					bool c=run&&Cond(i+1,e);
					int j=Stmt(e,run&&c);
					if(j<toks.Count&&toks[j].U=="ELSE")
						j=Stmt(j+1,run&&!c);
					return j;
				}
				case "BEGIN":
					if(i+1<toks.Count&&(toks[i+1].U=="TRAN"||toks[i+1].U=="TRANSACTION"))
					{
						// BEGIN TRAN maps to SQLite's BEGIN, which fails while a transaction is
						// already open, whereas SQL Server nests transactions and counts them in
						// @@TRANCOUNT.
						if(run)
							engine.NonQuery("BEGIN");
						return i+2;
					}
					for(e=i+1;toks[e].U!="END";)
						e=Stmt(e,run);
					return e+1;
				case "COMMIT":
				case "ROLLBACK":
					if(run)
						engine.NonQuery(u);
					return i+1<toks.Count&&(toks[i+1].U=="TRAN"||toks[i+1].U=="TRANSACTION")?i+2:i+1;
				case "DECLARE":
					return Declare(toks,i+1,vars,new List<string>());
				case "SET":
					e=EndOf(i+1,false);
					if(run&&toks[i+1].K=='v'&&toks[i+2].U=="=")
						Lookup(toks[i+1].T).Set(Eval(i+3,e));
					return e;
				case "EXEC":
				case "EXECUTE":
					return CallStmt(i+1,run);
				case "SELECT":
				case "INSERT":
				case "UPDATE":
				case "DELETE":
					e=EndOf(i+1,u=="UPDATE");
					if(run)
						Sql(i,e);
					return e;
			}
			// Any statement outside the keywords handled above, such as WHILE, RETURN or PRINT, is
			// rejected with error 156, although SQL Server accepts them.
			throw new TSqlException(156,"Incorrect syntax near the keyword '"+toks[i].T+"'.");
		}

		/// <summary>The end of the expression or statement from i: the next statement keyword or ; outside parentheses.</summary>
		int EndOf(int i,bool update)
		{
			int depth=0;
			bool setSeen=!update;
			for(;i<toks.Count;i++)
			{
				Tok t=toks[i];
				if(t.U=="(")
					depth++;
				else if(t.U==")")
					depth--;
				else if(depth==0&&t.U==";")
					return i;
				else if(depth==0&&t.K=='w')
				{
					if(t.U=="SET"&&!setSeen)
						setSeen=true;
					else if(Starts.Contains(t.U))
						return i;
				}
			}
			return i;
		}

		/// <summary>Declares the variables listed from j (a DECLARE, a procedure's parameters, sp_executesql's declaration), adding their names to order.</summary>
		public static int Declare(List<Tok> toks,int j,Dictionary<string,Var> vars,List<string> order)
		{
			while(j<toks.Count&&toks[j].K=='v')
			{
				string name=toks[j++].T;
				order.Add(name);
				Var v=new Var(toks[j++].T);
				if(j<toks.Count&&toks[j].U=="(")
				{
					while(toks[j].U!=")")
						j++;
					j++;
				}
				if(j<toks.Count&&toks[j].U=="OUTPUT")
					j++;
				vars[name]=v;
				if(j<toks.Count&&toks[j].U==",")
					j++;
				else
					break;
			}
			return j;
		}

		Var Lookup(string name)
		{
			Var v;
			if(!vars.TryGetValue(name,out v))
				throw new TSqlException(137,"Must declare the scalar variable \""+name+"\".");
			return v;
		}

		object Eval(int a,int b)
		{
			if(b==a+1&&toks[a].K=='v'&&!toks[a].U.StartsWith("@@"))
				return Lookup(toks[a].T).Value;
			using(SqliteCommand cmd=engine.Command("SELECT "+Translate(a,b),vars))
				return cmd.ExecuteScalar();
		}

		bool Cond(int a,int b)
		{
			using(SqliteCommand cmd=engine.Command("SELECT CASE WHEN "+Translate(a,b)+" THEN 1 ELSE 0 END",vars))
				return Convert.ToInt64(cmd.ExecuteScalar())==1;
		}

		int Match(int open)
		{
			int depth=0;
			for(int k=open;k<toks.Count;k++)
			{
				if(toks[k].U=="(")
					depth++;
				else if(toks[k].U==")"&&--depth==0)
					return k;
			}
			throw new TSqlException(102,"Incorrect syntax: missing ')'.");
		}

		/// <summary>SQLite text for the tokens a to b: variables as parameters, T-SQL functions and types rewritten.</summary>
		string Translate(int a,int b)
		{
			List<string> parts=new List<string>();
			bool identity=false;
			for(int k=a;k<b;k++)
			{
				Tok t=toks[k];
				if(t.K=='v')
				{
					if(t.U=="@@ERROR")
						parts.Add(error.ToString());
					else
					{
						Lookup(t.T);
						parts.Add(ParamName(t.T));
					}
				}
				else if(t.K=='w'&&t.U=="GETDATE"&&k+2<b&&toks[k+1].U=="(")
				{
					parts.Add("strftime('%Y-%m-%d %H:%M:%f','now','localtime')");
					k+=2;
				}
				else if(t.K=='w'&&t.U=="CONVERT"&&k+1<b&&toks[k+1].U=="(")
				{
					int close=Match(k+1);
					int comma=Until(k+2,close,",");
					int end=Until(comma+1,close,",");
					string x=Translate(comma+1,end);
					string style=end<close?toks[end+1].T:"";
					// CONVERT ignores its target type and honours only styles 20 and 126. Any
					// other style gives the value's plain text, unlike SQL Server, which formats
					// by both type and style.
					parts.Add(style=="20"?"substr("+x+",1,19)":style=="126"?"replace("+x+",' ','T')":"CAST("+x+" AS TEXT)");
					k=close;
				}
				else if(t.K=='w'&&t.U=="IDENTITY"&&k+1<b&&toks[k+1].U=="(")
				{
					parts[parts.Count-1]="INTEGER";
					identity=true;
					k=Match(k+1);
				}
				else if(identity&&t.U=="KEY")
				{
					parts.Add("KEY AUTOINCREMENT");
					identity=false;
				}
				else
					parts.Add(t.T);
			}
			StringBuilder sb=new StringBuilder();
			for(int k=0;k<parts.Count;k++)
			{
				if(k>0&&parts[k]!="."&&parts[k-1]!=".")
					sb.Append(' ');
				sb.Append(parts[k]);
			}
			return sb.ToString();
		}

		/// <summary>A plain SELECT, INSERT, UPDATE or DELETE; SELECT @v=... assigns from each row instead of returning them.</summary>
		void Sql(int i,int e)
		{
			string kind=toks[i].U;
			int cmdType=kind=="SELECT"?0xC1:kind=="INSERT"?0xC3:kind=="UPDATE"?0xC5:0xC4;
			byte done=(byte)(inProc?0xFF:0xFD);
			try
			{
				if(kind=="SELECT"&&i+2<e&&toks[i+1].K=='v'&&toks[i+2].U=="=")
					AssignSelect(i,e);
				else
				{
					using(SqliteCommand cmd=engine.Command(Translate(i,e),vars))
					{
						if(kind=="SELECT")
						{
							int n=Rows(cmd);
							w.Done(done,0x11,cmdType,n);
						}
						else
							w.Done(done,0x11,cmdType,cmd.ExecuteNonQuery());
					}
				}
				// @@error changes only after SELECT, INSERT, UPDATE or DELETE in this stub; SQL
				// Server resets it after every statement, including SET and IF.
				error=0;
			}
			catch(SqliteException ex)
			{
				error=Number(ex);
				w.Error(error,ex.Message);
				w.Done(done,0x03,cmdType,0);
			}
		}

		void AssignSelect(int i,int e)
		{
			List<string> names=new List<string>();
			List<string> exprs=new List<string>();
			string rest="";
			for(int k=i+1;;)
			{
				names.Add(toks[k].T);
				int m=Until(k+2,e,",","FROM");
				exprs.Add(Translate(k+2,m));
				if(m<e&&toks[m].U==",")
				{
					k=m+1;
					continue;
				}
				rest=Translate(m,e);
				break;
			}
			using(SqliteCommand cmd=engine.Command("SELECT "+string.Join(", ",exprs)+" "+rest,vars))
			using(SqliteDataReader r=cmd.ExecuteReader())
				while(r.Read())
					for(int c=0;c<names.Count;c++)
						Lookup(names[c]).Set(r.GetValue(c));
		}

		/// <summary>Sends a SELECT's rows with SQL Server types taken from the declared column types.</summary>
		int Rows(SqliteCommand cmd)
		{
			List<object[]> rows=new List<object[]>();
			string[] names;
			char[] kinds;
			using(SqliteDataReader r=cmd.ExecuteReader())
			{
				names=new string[r.FieldCount];
				kinds=new char[r.FieldCount];
				for(int c=0;c<names.Length;c++)
				{
					names[c]=r.GetName(c);
					try
					{
						kinds[c]=Var.Kind(r.GetDataTypeName(c));
					}
					catch(Exception)
					{
						kinds[c]='?';
					}
				}
				while(r.Read())
				{
					object[] row=new object[names.Length];
					for(int c=0;c<row.Length;c++)
						try
						{
							row[c]=r.GetValue(c);
						}
						catch(FormatException)
						{
							row[c]=r.GetString(c);
						}
					rows.Add(row);
				}
			}
			for(int c=0;c<names.Length;c++)
			{
				if(kinds[c]=='?')
				{
					kinds[c]='s';
					foreach(object[] row in rows)
						if(!(row[c] is DBNull))
						{
							object v=row[c];
							kinds[c]=v is long||v is int?'i':v is bool?'b':v is DateTime?'d':'s';
							break;
						}
				}
				foreach(object[] row in rows)
					row[c]=Var.Coerce(kinds[c],row[c]);
			}
			w.Rows(names,kinds,rows);
			return rows.Count;
		}

		/// <summary>EXEC name args, or a procedure named as a batch's first word.</summary>
		int CallStmt(int i,bool run)
		{
			int e=EndOf(i+1,false);
			if(run)
			{
				List<Arg> args=new List<Arg>();
				for(int a=i+1;a<e;)
				{
					int b=Until(a,e,",");
					args.Add(new Arg{Value=Eval(a,b)});
					a=b+1;
				}
				Call(toks[i].T,args,new Dictionary<string,Var>(StringComparer.OrdinalIgnoreCase));
			}
			return e;
		}

		/// <summary>Runs a stored procedure with its parameters in vars, given by position or by name.</summary>
		public void Call(string name,List<Arg> args,Dictionary<string,Var> vars)
		{
			List<Tok> proc=Lex(engine.ProcedureText(name));
			List<string> order=new List<string>();
			int j=Declare(proc,3,vars,order);
			for(int a=0;a<args.Count;a++)
			{
				string p=args[a].Name??(a<order.Count?order[a]:null);
				if(p==null||!vars.ContainsKey(p))
					throw new TSqlException(8145,(p??"Argument "+(a+1))+" is not a parameter for procedure "+name+".");
				vars[p].Set(args[a].Value);
			}
			// A parameter given no argument runs as NULL here, whereas SQL Server raises an error
			// for a parameter that has no default.
			new Executor(engine,proc.GetRange(j+1,proc.Count-j-1),vars,w,true).RunStatements(0);
		}
	}
}
