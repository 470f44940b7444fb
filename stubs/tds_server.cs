// Stand-in for SQL Server, for local runs and tests only: it speaks the part of TDS that
// Mono's System.Data.SqlClient uses, on 127.0.0.1:1433, and runs each statement unchanged
// in an in-memory SQLite database loaded from the SQL file named on its command line.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

class tds_server
{
	static SqliteConnection db=new SqliteConnection("Data Source=:memory:");
	static byte[] collation={9, 4, 0xD0, 0, 0x34};

	static void Main(string[] args)
	{
		db.Open();
		new SqliteCommand(File.ReadAllText(args[0]), db).ExecuteNonQuery();
		TcpListener listener=new TcpListener(IPAddress.Loopback, 1433);
		listener.Start();
		while(true)
		{
			TcpClient client=listener.AcceptTcpClient();
			new Thread(() => serve(client)).Start();
		}
	}

	// answer each message of one connection until the client closes it
	static void serve(TcpClient client)
	{
		try
		{
			Stream net=client.GetStream();
			while(true)
			{
				byte type;
				byte[] message=read_message(net, out type);
				BinaryReader r=new BinaryReader(new MemoryStream(message), Encoding.Unicode);
				MemoryStream reply=new MemoryStream();
				BinaryWriter w=new BinaryWriter(reply, Encoding.Unicode);
				if(type==0x12)
					// PRELOGIN: VERSION, ENCRYPTION not supported, INSTOPT, MARS off
					w.Write(new byte[] {0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2, 0, 0});
				else if(type==0x10)
				{
					// LOGIN7: any login is taken; collation, LOGINACK for TDS 7.4, DONE
					w.Write(new byte[] {0xE3, 8, 0, 7, 5});
					w.Write(collation);
					w.Write(new byte[] {0, 0xAD, 18, 0, 1, 0x74, 0, 0, 4});
					b_varchar(w, "stub");
					w.Write(new byte[] {1, 0, 0, 0, 0xFD, 0, 0, 0, 0});
					w.Write(0L);
				}
				else
				{
					// SQL batch (0x01) or RPC (0x03), both behind ALL_HEADERS
					r.BaseStream.Position=r.ReadInt32();
					SqliteCommand command=new SqliteCommand(db);
					if(type==0x01)
						command.CommandText=new string(r.ReadChars((message.Length-(int)r.BaseStream.Position)/2));
					else
					{
						// sp_executesql: the statement, its declarations, then the named values
						r.ReadBytes(6);	// 0xFFFF, proc id, option flags
						for(int i=0;r.BaseStream.Position<message.Length;i++)
						{
							string name=new string(r.ReadChars(r.ReadByte()));
							r.ReadBytes(9);	// status, then NVARCHAR's TYPE_INFO
							int length=r.ReadUInt16();
							string value=length==0xFFFF ? null : new string(r.ReadChars(length/2));
							if(i==0)
								command.CommandText=value;
							else if(i>1)
								command.Parameters.AddWithValue(name, value);
						}
					}
					lock(db)
						write_result(w, command.ExecuteReader());
				}
				send(net, reply.ToArray());
			}
		}
		catch(Exception)
		{
		}
		client.Close();
	}

	// COLMETADATA, one ROW a row, DONE
	static void write_result(BinaryWriter w, SqliteDataReader reader)
	{
		int columns=reader.FieldCount;
		bool[] text=new bool[columns];
		w.Write((byte)0x81);
		w.Write((short)columns);
		for(int i=0;i<columns;i++)
		{
			// user type, then flags: nullable, so that every int comes as INTN with its length
			w.Write(0);
			w.Write((short)1);
			text[i]=reader.GetFieldType(i)==typeof(string);
			if(text[i])
			{
				w.Write(new byte[] {0xE7, 0x40, 0x1F});
				w.Write(collation);
			}
			else
				w.Write(new byte[] {0x26, 4});
			b_varchar(w, reader.GetName(i));
		}
		long rows=0;
		for(;reader.Read();rows++)
		{
			w.Write((byte)0xD1);
			for(int i=0;i<columns;i++)
			{
				if(text[i])
				{
					string value=reader.GetString(i);
					w.Write((short)(value.Length*2));
					w.Write(value.ToCharArray());
				}
				else
				{
					w.Write((byte)4);
					w.Write(Convert.ToInt32(reader.GetValue(i)));
				}
			}
		}
		reader.Close();
		w.Write(new byte[] {0xFD, 0x10, 0, 0xC1, 0});
		w.Write(rows);
	}

	static void b_varchar(BinaryWriter w, string text)
	{
		w.Write((byte)text.Length);
		w.Write(text.ToCharArray());
	}

	// the packets of one message: 8-byte header, status 0x01 on the last
	static byte[] read_message(Stream net, out byte type)
	{
		BinaryReader r=new BinaryReader(net);
		MemoryStream message=new MemoryStream();
		byte[] header;
		do
		{
			header=r.ReadBytes(8);
			byte[] body=r.ReadBytes((header[2]<<8|header[3])-8);
			message.Write(body, 0, body.Length);
		} while((header[1]&1)==0);
		type=header[0];
		return message.ToArray();
	}

	static void send(Stream net, byte[] data)
	{
		int at=0;
		do
		{
			// one write a packet: the client takes each packet in a single read
			int n=Math.Min(4088, data.Length-at);
			byte[] packet=new byte[n+8];
			packet[0]=4;
			packet[1]=(byte)(at+n==data.Length ? 1 : 0);
			packet[2]=(byte)((n+8)>>8);
			packet[3]=(byte)(n+8);
			packet[6]=1;
			Array.Copy(data, at, packet, 8, n);
			net.Write(packet, 0, n+8);
			at+=n;
		} while(at<data.Length);
	}
}
