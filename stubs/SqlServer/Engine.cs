// Stand-in for Microsoft SQL Server: runs the T-SQL this project sends (variables, IF/ELSE,
// BEGIN...END, transactions, @@error, procedures) and hands plain SELECT/INSERT/UPDATE/DELETE,
// with the variables bound as parameters, to SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServer
{
	/// <summary>A T-SQL variable or parameter: its declared type and its value.</summary>
	class Var
	{
		public string Type;
		public object Value=DBNull.Value;

		public Var(string type)
		{
			Type=type;
		}

		public void Set(object v)
		{
			Value=Coerce(Kind(Type),v);
		}

		/// <summary>i int, b bit, d datetime, s text; '?' for an unknown type.</summary>
		public static char Kind(string type)
		{
			string t=(type??"").ToLowerInvariant();
			if(t.Contains("bit"))
				return 'b';
			if(t.Contains("int"))
				return 'i';
			if(t.Contains("date")||t.Contains("time"))
				return 'd';
			if(t.Contains("char")||t.Contains("text"))
				return 's';
			return '?';
		}

		public static object Coerce(char kind,object v)
		{
			if(v==null||v is DBNull)
				return DBNull.Value;
			CultureInfo inv=CultureInfo.InvariantCulture;
			switch(kind)
			{
				case 'i': return v is string?int.Parse(((string)v).Trim(),inv):Convert.ToInt32(v,inv);
				case 'b': return v is string?((string)v).Trim()=="1"||((string)v).Trim().ToLowerInvariant()=="true":Convert.ToInt64(v,inv)!=0;
				case 'd': return v is DateTime?v:DateTime.Parse(v.ToString(),inv);
				case 's': return TokenWriter.Text(v);
			}
			return v;
		}
	}

	class Tok
	{
		public char K;	// w word, v variable, s string, n number, p punctuation
		public string T;
		public string U;
	}

	class Engine
	{
		SqliteConnection db;

		public Engine(string dataFile,string script)
		{
			bool fresh=!File.Exists(dataFile);
			db=new SqliteConnection("Data Source="+dataFile+";Version=3");
			db.Open();
			NonQuery("PRAGMA foreign_keys=ON");
			if(fresh)
			{
				NonQuery("CREATE TABLE stub_procedures(name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT)");
				foreach(string batch in Regex.Split(File.ReadAllText(script),@"^\s*GO\s*$",RegexOptions.Multiline|RegexOptions.IgnoreCase))
				{
					TokenWriter w=new TokenWriter();
					w.Echo=true;
					if(batch.Trim()!="")
						Batch(batch,w);
				}
			}
		}

		public int NonQuery(string sql)
		{
			using(SqliteCommand cmd=new SqliteCommand(sql,db))
				return cmd.ExecuteNonQuery();
		}

		public SqliteCommand Command(string sql,Dictionary<string,Var> vars)
		{
			SqliteCommand cmd=new SqliteCommand(sql,db);
			foreach(KeyValuePair<string,Var> v in vars)
			{
				object val=v.Value.Value;
				if(val is DateTime||val is bool)
					val=TokenWriter.Text(val);
				cmd.Parameters.AddWithValue(Executor.ParamName(v.Key),val);
			}
			return cmd;
		}

		/// <summary>A SQL batch: its statements run one after another; the last DONE ends the answer.</summary>
		public void Batch(string sql,TokenWriter w)
		{
			// Every batch and RPC holds a lock on the engine, so requests from all sessions run
			// one at a time, unlike SQL Server, which serves connections concurrently.
			lock(this)
			{
				Executor ex=new Executor(this,Executor.Lex(sql),new Dictionary<string,Var>(StringComparer.OrdinalIgnoreCase),w,false);
				ex.Source=sql;
				ex.Guarded(delegate { ex.RunBatch(); });
				w.Done(0xFD,w.Failed?2:0,0,0);
			}
		}

		/// <summary>An RPC: sp_executesql or a stored procedure, then its OUTPUT values.</summary>
		public void Rpc(string name,List<Arg> args,TokenWriter w)
		{
			lock(this)
			{
				Dictionary<string,Var> vars=new Dictionary<string,Var>(StringComparer.OrdinalIgnoreCase);
				Executor ex=new Executor(this,new List<Tok>(),vars,w,true);
				ex.Guarded(delegate
				{
					if(name.ToLowerInvariant()=="sp_executesql")
					{
						if(args.Count>1)
							Executor.Declare(Executor.Lex(args[1].Value.ToString()),0,vars,new List<string>());
						for(int i=2;i<args.Count;i++)
							vars[args[i].Name].Set(args[i].Value);
						new Executor(this,Executor.Lex(args[0].Value.ToString()),vars,w,true).RunBatch();
					}
					else
						ex.Call(name,args,vars);
				});
				// The return status is always 0 here, whereas SQL Server sends the value the
				// procedure returned.
				w.ReturnStatus(0);
				foreach(Arg a in args)
					if(a.Output&&vars.ContainsKey(a.Name))
						w.ReturnValue(a.Name,Var.Kind(vars[a.Name].Type),vars[a.Name].Value);
				w.Done(0xFE,w.Failed?2:0,0,0);
			}
		}

		public string ProcedureText(string name)
		{
			using(SqliteCommand cmd=new SqliteCommand("SELECT text FROM stub_procedures WHERE name=@name",db))
			{
				cmd.Parameters.AddWithValue("@name",name);
				object text=cmd.ExecuteScalar();
				if(text==null)
					throw new TSqlException(2812,"Could not find stored procedure '"+name+"'.");
				return (string)text;
			}
		}

		public void StoreProcedure(string name,string text)
		{
			// A second CREATE PROCEDURE with the same name fails on the primary key and is
			// reported as error 2627, not as SQL Server's error for an object that already exists.
			using(SqliteCommand cmd=new SqliteCommand("INSERT INTO stub_procedures(name,text) VALUES(@name,@text)",db))
			{
				cmd.Parameters.AddWithValue("@name",name);
				cmd.Parameters.AddWithValue("@text",text);
				cmd.ExecuteNonQuery();
			}
		}
	}

	class TSqlException : Exception
	{
		public int Number;

		public TSqlException(int number,string message) : base(message)
		{
			Number=number;
		}
	}
}
