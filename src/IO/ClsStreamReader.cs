using System;
using System.IO;

namespace Node.DEAdapter.IO
{
	/// <summary>
	/// ClsStreamReader 类，Stream处理类。
	/// </summary>
	public class ClsStreamReader
	{
		private Stream eftStream;
		
		public ClsStreamReader(Stream aStream)
		{
			eftStream=aStream;
		}

		public Byte[] EftGetBytes()
		{
			Byte[] result=null;
			try
			{
				long length=0;
				long total=0;
				int last=0;
				Byte[] tmpBytes=new Byte[10*1024];
				// Needs a seekable stream with a known Length, and reads from its start.
				length=eftStream.Length;
				eftStream.Position=0;
				result=new Byte[length];
				// Copies in 10 KB blocks. Example: a length of 25000 gives 2 full blocks of 10240
				// bytes and a last block of 4520 bytes.
				total=length/(10*1024);
				last=(int)(length%(10*1024));
				for(int i=0;i<total;i++)
				{
					EftRead(tmpBytes,10*1024);
					for(int j=0;j<(10*1024);j++)
						result[(10*1024)*i+j]=tmpBytes[j];
				}
				EftRead(tmpBytes,last);
				for(int i=0;i<last;i++)
					result[10*1024*total+i]=tmpBytes[i];
			}
			catch(Exception)
			{
				// Any failure returns null rather than a partial array.
				result =null;
			}
			return result;
		}

		/// <summary>
		/// Reads count bytes into buffer, over as many reads as the stream needs.
		/// </summary>
		private void EftRead(Byte[] buffer, int count)
		{
			int done=0;
			int read=1;
			while(done<count && read>0)
			{
				read=eftStream.Read(buffer,done,count-done);
				done+=read;
			}
		}

		public Stream EftGetStream()
		{
			return eftStream;
		}
		
		public void EftClose()
		{
			try
			{
				// Errors on close are ignored, and the stream reference is dropped either way.
				if(eftStream!=null){eftStream.Close();}
				eftStream=null;
			}
			catch(Exception)
			{
				// DO NOTHING
			}
		}
	}
}
