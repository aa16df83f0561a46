// Stand-in for Microsoft SQL Server, which cannot be had here: it listens on 127.0.0.1, speaks the
// part of TDS 7.4 that Mono's System.Data.SqlClient uses and runs this project's T-SQL on SQLite.
// Usage: SqlServer.exe DATAFILE SCRIPT [PORT]; on a new DATAFILE it first runs SCRIPT, split at GO lines.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
	class Program
	{
		static void Main(string[] args)
		{
			if(args.Length<2)
			{
				Console.Error.WriteLine("usage: SqlServer.exe DATAFILE SCRIPT [PORT]");
				Environment.Exit(2);
			}
			Engine engine=new Engine(args[0],args[1]);
			int port=args.Length>2?int.Parse(args[2]):1433;
			TcpListener listener=new TcpListener(IPAddress.Loopback,port);
			listener.Start();
			Console.WriteLine("SQL Server stand-in on 127.0.0.1:"+port+", data in "+args[0]);
			while(true)
			{
				TdsSession session=new TdsSession(listener.AcceptTcpClient(),engine);
				Thread t=new Thread(session.Run);
				t.IsBackground=true;
				t.Start();
			}
		}
	}

	/// <summary>One client connection: reads TDS messages and answers them.</summary>
	class TdsSession
	{
		// Chinese_PRC_CI_AS: LCID 0x0804 with sort id 0, so the client encodes varchar as code page 936.
		public static readonly byte[] Collation={0x04,0x08,0xD0,0x00,0x00};
		public static readonly Encoding Ansi=Encoding.GetEncoding(936);
		Stream stream;
		Engine engine;

		public TdsSession(TcpClient client,Engine engine)
		{
			stream=client.GetStream();
			this.engine=engine;
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] msg;
				while((msg=Read(out type))!=null)
				{
					if(type==0x12)
					{
						// The prelogin answer always declines encryption, so the session never
						// negotiates TLS the way SQL Server can.
						Send(new byte[]{0,0,0x0B,0,6, 1,0,0x11,0,1, 0xFF, 0x0C,0,0x0F,0xA0,0,0, 2});
						continue;
					}
					TokenWriter w=new TokenWriter();
					// Every login is accepted without checking the user or password, unlike SQL
					// Server.
					if(type==0x10)
						w.LoginAck();
					else if(type==0x01)
					{
						int p=BitConverter.ToInt32(msg,0);
						engine.Batch(Encoding.Unicode.GetString(msg,p,msg.Length-p),w);
					}
					else if(type==0x03)
						Rpc(msg,w);
					else
						w.Done(0xFD,type==0x06?0x20:0,0,0);
					Send(w.ToArray());
				}
			}
			catch(IOException) {}
			catch(ObjectDisposedException) {}
			finally
			{
				stream.Close();
			}
		}

		byte[] Read(out byte type)
		{
			MemoryStream ms=new MemoryStream();
			byte[] head=new byte[8];
			type=0;
			while(true)
			{
				if(!Fill(head))
					return null;
				type=head[0];
				byte[] body=new byte[(head[2]<<8|head[3])-8];
				if(!Fill(body))
					return null;
				ms.Write(body,0,body.Length);
				if((head[1]&1)!=0)
					return ms.ToArray();
			}
		}

		bool Fill(byte[] buf)
		{
			for(int n=0;n<buf.Length;)
			{
				int r=stream.Read(buf,n,buf.Length-n);
				if(r<=0)
					return false;
				n+=r;
			}
			return true;
		}

		void Send(byte[] data)
		{
			int pos=0,id=1;
			do
			{
				int n=Math.Min(4088,data.Length-pos);
				byte[] pkt=new byte[n+8];
				pkt[0]=0x04;
				pkt[1]=(byte)(pos+n>=data.Length?1:0);
				pkt[2]=(byte)((n+8)>>8);
				pkt[3]=(byte)(n+8);
				pkt[6]=(byte)id++;
				Array.Copy(data,pos,pkt,8,n);
				stream.Write(pkt,0,pkt.Length);
				pos+=n;
			}
			while(pos<data.Length);
			stream.Flush();
		}

		void Rpc(byte[] m,TokenWriter w)
		{
			int p=BitConverter.ToInt32(m,0);
			int len=BitConverter.ToUInt16(m,p);
			p+=2;
			string name;
			if(len==0xFFFF)
			{
				name=BitConverter.ToUInt16(m,p)==10?"sp_executesql":"?";
				p+=2;
			}
			else
			{
				name=Encoding.Unicode.GetString(m,p,len*2);
				p+=len*2;
			}
			p+=2;
			var args=new System.Collections.Generic.List<Arg>();
			while(p<m.Length)
			{
				Arg a=new Arg();
				int n=m[p++];
				a.Name=Encoding.Unicode.GetString(m,p,n*2);
				p+=n*2;
				a.Output=(m[p++]&1)!=0;
				a.Value=ReadValue(m,ref p);
				args.Add(a);
			}
			engine.Rpc(name,args,w);
		}

		static object ReadValue(byte[] m,ref int p)
		{
			byte t=m[p++];
			switch(t)
			{
				case 0x26:
				{
					p++;
					int n=m[p++];
					p+=n;
					if(n==0)
						return DBNull.Value;
					return n==1?m[p-1]:n==2?BitConverter.ToInt16(m,p-2):n==4?BitConverter.ToInt32(m,p-4):(object)BitConverter.ToInt64(m,p-8);
				}
				case 0xE7: case 0xA7:
				{
					p+=7;
					int n=BitConverter.ToUInt16(m,p);
					p+=2;
					if(n==0xFFFF)
						return DBNull.Value;
					p+=n;
					return (t==0xE7?Encoding.Unicode:Ansi).GetString(m,p-n,n);
				}
			}
			// Only intn, nvarchar and varchar parameters are read; any other type throws here,
			// while SQL Server accepts every TDS parameter type.
			throw new NotSupportedException("parameter type 0x"+t.ToString("X2"));
		}
	}

	/// <summary>A parameter of an RPC call, as the client sent it.</summary>
	class Arg
	{
		public string Name;
		public bool Output;
		public object Value;
	}
}
