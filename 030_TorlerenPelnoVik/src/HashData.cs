using System.Security.Cryptography;
using System.Text;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// MD5 checksum of name/value pairs, such as the fields of one input record.
		/// </summary>
		internal class HashData
		{
			private StringBuilder mData = new StringBuilder();

			/// <summary>Starts a new checksum.</summary>
			public void Initialize()
			{
				mData.Length = 0;
			}

			public void AddData(string aName, string aValue)
			{
				mData.Append(aName).Append('=').Append(aValue).Append('\n');
			}

			/// <summary>The checksum of what was added since Initialize, as 32 hex digits.</summary>
			public Result HashValue
			{
				get
				{
					using (MD5 md5 = MD5.Create())
					{
						byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(mData.ToString()));
						StringBuilder text = new StringBuilder(32);
						foreach (byte b in hash)
						{
							text.Append(b.ToString("x2"));
						}
						return new StringResult(text.ToString());
					}
				}
			}
		}
	}
}
