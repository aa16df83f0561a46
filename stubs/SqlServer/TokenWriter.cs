// Stand-in for Microsoft SQL Server: writes the TDS answer tokens (login, result sets, DONE,
// errors, OUTPUT values) that Mono's System.Data.SqlClient reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServer
{
	class TokenWriter
	{
		MemoryStream ms=new MemoryStream();
		BinaryWriter b;
		public bool Echo;
		public bool Failed;

		public TokenWriter()
		{
			b=new BinaryWriter(ms);
		}

		public byte[] ToArray()
		{
			b.Flush();
			return ms.ToArray();
		}

		void BVarChar(string s)
		{
			b.Write((byte)s.Length);
			b.Write(Encoding.Unicode.GetBytes(s));
		}

		public void LoginAck()
		{
			b.Write(new byte[]{0xE3,0x08,0x00,0x07,0x05});
			b.Write(TdsSession.Collation);
			b.Write((byte)0);
			string prog="SQL Server stand-in";
			b.Write((byte)0xAD);
			b.Write((ushort)(10+prog.Length*2));
			b.Write(new byte[]{1,0x74,0,0,0x04});
			BVarChar(prog);
			b.Write(new byte[]{12,0,0,0});
			Done(0xFD,0,0,0);
		}

		public void Done(byte token,int status,int cmd,long count)
		{
			b.Write(token);
			b.Write((ushort)status);
			b.Write((ushort)cmd);
			b.Write(count);
		}

		public void Error(int number,string message)
		{
			if(Echo)
				Console.Error.WriteLine("error "+number+": "+message);
			Failed=true;
			string server="127.0.0.1";
			b.Write((byte)0xAA);
			b.Write((ushort)(4+1+1+2+message.Length*2+1+server.Length*2+1+4));
			b.Write(number);
			b.Write((byte)1);
			b.Write((byte)16);
			b.Write((ushort)message.Length);
			b.Write(Encoding.Unicode.GetBytes(message));
			BVarChar(server);
			b.Write((byte)0);
			b.Write(1);
		}

		public void ReturnStatus(int value)
		{
			b.Write((byte)0x79);
			b.Write(value);
		}

		public void ReturnValue(string name,char kind,object value)
		{
			b.Write((byte)0xAC);
			b.Write((ushort)0);
			BVarChar(name);
			b.Write((byte)1);
			b.Write(0);
			b.Write((ushort)1);
			TypeInfo(kind);
			Value(kind,value);
		}

		/// <summary>COLMETADATA and ROW tokens; kinds are i int, b bit, d datetime, s nvarchar.</summary>
		public void Rows(string[] names,char[] kinds,List<object[]> rows)
		{
			b.Write((byte)0x81);
			b.Write((ushort)names.Length);
			for(int c=0;c<names.Length;c++)
			{
				b.Write(0);
				b.Write((ushort)1);
				TypeInfo(kinds[c]);
				BVarChar(names[c]);
			}
			foreach(object[] row in rows)
			{
				b.Write((byte)0xD1);
				for(int c=0;c<names.Length;c++)
					Value(kinds[c],row[c]);
			}
		}

		public static string Text(object v)
		{
			if(v is DateTime)
				return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff",CultureInfo.InvariantCulture);
			if(v is bool)
				return (bool)v?"1":"0";
			return Convert.ToString(v,CultureInfo.InvariantCulture);
		}

		void TypeInfo(char kind)
		{
			switch(kind)
			{
				case 'i': b.Write(new byte[]{0x26,4}); break;
				case 'b': b.Write(new byte[]{0x68,1}); break;
				case 'd': b.Write(new byte[]{0x6F,8}); break;
				default:
					b.Write((byte)0xE7);
					b.Write((ushort)8000);
					// Every text column and OUTPUT value is described as nvarchar(4000) with the
					// fixed collation, whatever the length of the source column.
					b.Write(TdsSession.Collation);
					break;
			}
		}

		void Value(char kind,object v)
		{
			bool isNull=v==null||v is DBNull;
			if(kind=='s')
			{
				byte[] data=isNull?null:Encoding.Unicode.GetBytes(Text(v));
				b.Write((ushort)(isNull?0xFFFF:data.Length));
				if(!isNull)
					b.Write(data);
			}
			else if(isNull)
				b.Write((byte)0);
			else if(kind=='i')
			{
				b.Write((byte)4);
				b.Write(Convert.ToInt32(v,CultureInfo.InvariantCulture));
			}
			else if(kind=='b')
			{
				b.Write((byte)1);
				b.Write((byte)(Convert.ToBoolean(v)?1:0));
			}
			else
			{
				DateTime d=v is DateTime?(DateTime)v:DateTime.Parse(v.ToString(),CultureInfo.InvariantCulture);
				b.Write((byte)8);
				b.Write((d.Date-new DateTime(1900,1,1)).Days);
				b.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds*0.3));
			}
		}
	}
}
