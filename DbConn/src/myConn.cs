/*
 * Seeds a forum database. Given a non-empty connection string, it runs one batch that adds a board
 * type and a board inside a transaction, then calls a stored procedure with fixed arguments. It
 * returns the connection, which is closed after each step. A null or empty string returns null and
 * touches nothing.
 */
using System;
using System.Data.SqlClient;

namespace DbConn
{	
	/// <summary>
	/// myConn 数据库连接
	/// </summary>
	public class myConn
	{
		public myConn() {}

		/// <summary>
		/// 数据库连接
		/// </summary>
		/// <param name="sConnDes">连接串</param>
		/// <returns>返回数据库连接</returns>
		public SqlConnection GetConn( string sConnDes)
		{
			if(sConnDes!=null && sConnDes!="")	
			{
				SqlConnection  conn= new SqlConnection(sConnDes);
				string strCmdSQL ;
				strCmdSQL = "begin tran" ;
				strCmdSQL += " Declare @BoardTypeID int" ;
				strCmdSQL += " Declare @iMaxId int" ;
				strCmdSQL += " Declare @UserInfoId int" ;
				strCmdSQL += " Declare @iError int" ;

				// A new ID is Max(ID)+1, or 1 when the table is empty; a table whose largest ID is
				// 7 gives 8.
				strCmdSQL += " select @iMaxId=Max(ID) from KL_BBS_BoardType" ;
				strCmdSQL += " if @iMaxId is not null" ;
				strCmdSQL += " select @iMaxId=@iMaxId+1" ;
				strCmdSQL += " else" ;
				strCmdSQL += " select @iMaxId=1" ;
                
				strCmdSQL += " insert into KL_BBS_BoardType(ID, BoardType, BoardAlive)" ;
				strCmdSQL += " values(@iMaxId,'www.bbsvendor.example',1)" ;
				// @@error is saved here because each later statement resets it. The final check
				// combines it with the error of the last insert.
				strCmdSQL += " select @iError=@@error" ;
				strCmdSQL += " select @BoardTypeID=@iMaxId" ;

				strCmdSQL += " select @iMaxId=Max(ID) from KL_BBS_Board" ;
				strCmdSQL += " if @iMaxId is not null" ;
				strCmdSQL += " select @iMaxId=@iMaxId+1" ;
				strCmdSQL += " else" ;
				strCmdSQL += " select @iMaxId=1" ;
				
				// If no user is named admin, @UserInfoId stays NULL for the insert below.
				strCmdSQL += " select @UserInfoId=ID from KL_BBS_UserInfo where UserName='admin'" ;

				strCmdSQL += " insert into KL_BBS_Board(BoardId,BoardType,BoardExp,BoardOwn,BoardLive)" ;
				strCmdSQL += " values(@iMaxId,@BoardTypeID,'技术支持',@UserInfoId,1)" ;
				strCmdSQL += " if @@error<>0 or @iError<>0" ;
				strCmdSQL += "   rollback tran" ;
				strCmdSQL += " else" ;
				strCmdSQL += "   commit tran " ;

				SqlCommand myCommand = new SqlCommand(strCmdSQL,conn) ;
                // The open is outside the try, so a failure to connect is not caught here.
                myCommand.Connection.Open();
				try
				{
					myCommand.ExecuteNonQuery();
					myCommand.Connection.Close();

					// This command reuses the same connection, reopened after the batch closed it.
					strCmdSQL = "KL_House_Article_new 1,0,'admin','欢迎使用 www.bbsvendor.example 开发的BBSVer1.0系统！','由于开发仓促只提供了一些基本的功能,请管理员和斑竹摸索使用;)  论坛使用问题请参考  http://www.bbsvendor.example/Bulletin/BBS.aspx?boardid=739','203.0.113.138',16,0";
					SqlCommand myCommand1 = new SqlCommand(strCmdSQL,conn) ;
					myCommand1.Connection.Open();
					myCommand1.ExecuteNonQuery();
					myCommand1.Connection.Close();
				}
				catch(SqlException e) 
				{ 
					// Errors from either command are only written to the console, and the
					// connection is still returned.
					Console.Write(e.Message);
					myCommand.Connection.Close();
				}
				return conn;
			}

			else
				return null;

		}
	}
}
