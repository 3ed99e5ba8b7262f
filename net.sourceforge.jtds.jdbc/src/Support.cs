using System;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Data.SqlTypes;

using JavaSql = Telerik.OpenAccess.RT.sql;

namespace net.sourceforge.jtds.jdbc
{
	/// <summary> This class provides support functions.
	/// 
	/// </summary>
	internal static class Support
	{
		// Reuse common values
		//-------------------------------------------------------
		internal static readonly decimal MAX_LONG_VAL = new decimal(long.MaxValue);
		internal static readonly decimal MAX_ULONG_VAL_PLUS_ONE = new decimal(ulong.MaxValue) + new decimal(1);
		
		private const int INTEGER_ZERO = 0;
		private const int INTEGER_ONE = 1;

		private const long LONG_ZERO = 0;
		private const long LONG_ONE = 1;

		private const float FLOAT_ZERO = 0.0f;
		private const float FLOAT_ONE = 1.0f;

		private const double DOUBLE_ZERO = 0.0d;
		private const double DOUBLE_ONE = 1.0d;
		
		private static readonly decimal BIG_DECIMAL_ZERO = new decimal(0);
		private static readonly decimal BIG_DECIMAL_ONE = new decimal(1);

		private static readonly DateTime DATE_ZERO = new DateTime(0);
		private static readonly DateTime TIME_ZERO = new DateTime(1970,1,1);

		//--------------------------------------------------------

		private static readonly decimal maxValue28 = decimal.Parse("9999999999999999999999999999", NumberStyles.Any);
		private static readonly SqlDecimal maxValue38 = SqlDecimal.Parse("99999999999999999999999999999999999999");

		// JDBC type map for Java types
		private static readonly Hashtable typeMap = new Hashtable();
		
		private static readonly char[] hex = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

		private static readonly GregorianCalendar cal = new GregorianCalendar();

		// Static initialization
		static Support()
		{
			// Build JDBC type map
			typeMap.Add(typeof(sbyte), JavaSql.Types.TINYINT);
			typeMap.Add(typeof(System.Int16), JavaSql.Types.SMALLINT);
			typeMap.Add(typeof(System.Int32), JavaSql.Types.INTEGER);
			typeMap.Add(typeof(System.Int64), JavaSql.Types.BIGINT);
			typeMap.Add(typeof(System.Single), JavaSql.Types.REAL);
			typeMap.Add(typeof(System.Double), JavaSql.Types.DOUBLE);
			typeMap.Add(typeof(decimal), JavaSql.Types.DECIMAL);
			//--------------------------------------------------------
			typeMap.Add(typeof(System.Boolean), JavaSql.Types.BOOLEAN);
			typeMap.Add(typeof(byte[]), JavaSql.Types.VARBINARY);
			typeMap.Add(typeof(JavaSql.Date), JavaSql.Types.DATE);
			typeMap.Add(typeof(JavaSql.Time), JavaSql.Types.TIME);
			typeMap.Add(typeof(JavaSql.Timestamp), JavaSql.Types.TIMESTAMP);
			//--------------------------------------------------------
			typeMap.Add(typeof(BlobImpl), JavaSql.Types.LONGVARBINARY);
			typeMap.Add(typeof(ClobImpl), JavaSql.Types.LONGVARCHAR);
			typeMap.Add(typeof(System.String), JavaSql.Types.VARCHAR);

			typeMap.Add(typeof(JavaSql.Blob), JavaSql.Types.LONGVARBINARY);
			typeMap.Add(typeof(JavaSql.Clob), JavaSql.Types.LONGVARCHAR);
		}
		
		//*** Public Static methods ***
		public static String toHex(byte[] bytes)
		{
			int count = bytes.Length;
			if (count > 0)
			{
				StringBuilder buf = new StringBuilder(count * 2);
				for (int i = 0; i < count; i++)
				{
					int b = bytes[i] & 0xff;
					buf.Append(hex[b >> 4]);
					buf.Append(hex[b & 0x0f]);
				}
				return buf.ToString();
			}
			else
				return "";
		}
		
		//*** Internal classes and methods ***
		
		/// <summary> 
		/// Normalize BigDecimal value for use as parameter.
		/// </summary>
		/// <param name="value">The BigDecimal parameter value.</param>
		/// <param name="maxPrecision">The maximum decimal precision.</param>
		/// <param name="scale">out parameter to get value scale for setScale().</param>
		internal static decimal? normalizeBigDecimal(decimal? value, int maxPrecision, out int scale)
		{
			if (value == null)
			{
				scale = 0;
				return null;
			}
			// A non-null value is returned unchanged; the scale of -1 tells the caller to apply
			// its own scale, and maxPrecision is not used.
			scale = -1; // Adapter needs to use setScale() and 'scale' var
			return (decimal)value;
		}

		/// <summary> 
		/// Convert a value to the JDBC type requested.
		/// 
		/// Conversions try to match those listed in table B4 in the JDBC 1.2
		/// API Reference. Conversions to other values where possible. Unrealistic
		/// conversions such as Boolean to Date will result in an exception.
		/// </summary>
		/// <param name="x">The object to convert.</param>
		/// <param name="jdbcType">The required JDBC type as defined in java.sql.Types.</param>
		/// <param name="charSet">The optional character set.</param>
		/// <returns> The converted value.</returns>
		/// <throws>  SQLException If the conversion is not possible. </throws>
		internal static Object convert(Object callerReference, Object x, int jdbcType, String charSet)
		{
			System.Object newValue;
			try
			{
				switch (jdbcType)
				{
					default:
						{
							// An unknown type code is a HY004 error, while known but unconvertible
							// values raise conversionError with 22005.
							throw new JavaSql.SQLException(Messages.getString("error.convert.badtypeconst", getJdbcTypeName(jdbcType)), "HY004");
						}

					case JavaSql.Types.JAVA_OBJECT:
						{
							throw conversionError(x, jdbcType);
						}

					case JavaSql.Types.UINT64:
						{
							// Null becomes 0 for UINT64, as for the other numeric primitives;
							// DECIMAL and NUMERIC return null instead.
							if (x == null)
								newValue = (System.UInt64) 0;
							else if (x is System.IConvertible)
								newValue = ((System.IConvertible) x).ToUInt64(null);
							else
								newValue = System.UInt64.Parse(x.ToString());
							break;
						}
						
					case JavaSql.Types.BIT: 
					case JavaSql.Types.BOOLEAN: 
						{
							if (x == null)
								newValue = false;
							else if (x is System.Boolean)
								newValue = (System.Boolean) x;
							else if (x is System.ValueType)
								newValue = (System.Convert.ToInt32(x) == 0?((System.Boolean) false):((System.Boolean) true));
							else if (x is System.String)
							{
								String str = ((System.String) x).Trim();
								newValue = (System.Boolean) (str.Equals("1") || str.Equals("true", StringComparison.OrdinalIgnoreCase));
							}
							else
								throw conversionError(x, jdbcType);
							break;
						}
					case JavaSql.Types.BINARY: 
					case JavaSql.Types.VARBINARY: 
						{
							if (x == null)
								newValue = null;
							else if (x is System.Byte[])
								newValue = x;
							else if (x is JavaSql.Blob)
							{
								JavaSql.Blob blob = (JavaSql.Blob) x;
								newValue = blob.getBytes(1, (int) blob.length());
							}
							else
							{
								if (x is JavaSql.Clob)
								{
									JavaSql.Clob clob = (JavaSql.Clob) x;
									long length = clob.length();
									// LOBs longer than int.MaxValue characters or bytes cannot be
									// read into a single array or string, so they are rejected
									// with 22000.
									if (length > int.MaxValue)
										throw new JavaSql.SQLException(Messages.getString("error.normalize.lobtoobig"), "22000");
									
									x = clob.getSubString(1, (int) length);
								}
								if (x is System.String)
								{
									// Without a character set the string is encoded as ISO-8859-1.
									if (charSet == null)
										charSet = "ISO-8859-1";
									
									try
									{
										newValue = System.Text.Encoding.GetEncoding(charSet).GetBytes((System.String) x);
									}
									catch (System.ArgumentException use)
									{
										newValue = SupportClassNTDS.ToByteArray(((String) x));
									}
								}
								else if (x is UniqueIdentifier)
								{
									newValue = ((UniqueIdentifier)x).getBytes();
								}
								else
									throw conversionError(x, jdbcType);
							}
							break;
						}
					
					case JavaSql.Types.CHAR: 
					case JavaSql.Types.VARCHAR: 
						{
							if (x == null)
								newValue = null;
							else if (x is System.String)
								newValue = x;
							else if (x is System.Decimal)
							{
								decimal decimalvalue = (decimal) x;
								newValue = decimalvalue.ToString("G");
							}
							else if (x is System.Boolean)
								newValue = ((System.Boolean) x)?"1":"0";
							else if (x is System.ValueType)
								newValue = x.ToString();
							else if (x is JavaSql.Clob)
							{
								JavaSql.Clob clob = (JavaSql.Clob) x;
								long length = clob.length();
								if (length > int.MaxValue)
									throw new JavaSql.SQLException(Messages.getString("error.normalize.lobtoobig"), "22000");
								
								newValue = clob.getSubString(1, (int) length);
							}
							else
							{
								if (x is JavaSql.Blob)
								{
									JavaSql.Blob blob = (JavaSql.Blob) x;
									long length = blob.length();
									if (length > int.MaxValue)
										throw new JavaSql.SQLException(Messages.getString("error.normalize.lobtoobig"), "22000");
									
									x = blob.getBytes(1, (int) length);
								}
								if (x is System.Byte[])
								{
									try
									{
										newValue = System.Text.Encoding.GetEncoding(charSet).GetString((System.Byte[])x);
									}
									catch (System.ArgumentException use)
									{
										newValue = new String(SupportClassNTDS.ToCharArray(((System.Byte[]) x)));
									}
								}
								else
									newValue = x.ToString();
							}
							break;
						}
					
					case JavaSql.Types.TINYINT: 
					case JavaSql.Types.SMALLINT: 
					case JavaSql.Types.INTEGER: 
						{
							if (x == null)
								newValue = (System.Int32) INTEGER_ZERO;
							else if (x is System.Int32)
								newValue = x;
							else if (x is System.Byte)
								newValue = (System.Int32) ((System.Int32) ((System.Byte) x & 0xff));
							else if (x is System.ValueType)
								newValue = System.Convert.ToInt32(x);
							else if (x is System.String)
								newValue = System.Int32.Parse(((System.String) x).Trim());
							else if (x is System.Boolean)
								newValue = (System.Boolean) x?((System.Int32) INTEGER_ONE):((System.Int32) INTEGER_ZERO);
							else if (x is System.IConvertible)
								newValue = ((System.IConvertible) x).ToInt32(null);
							else
								throw conversionError(x, jdbcType);
							break;
						}
					
					case JavaSql.Types.BIGINT: 
						{
							if (x == null)
								newValue = (System.Int64) LONG_ZERO;
							else if (x is System.Int64)
								newValue = x;
							else if (x is System.Byte)
								newValue = (System.Int64) ((System.Int32) ((System.Byte) x & 0xff));
							else if (x is System.ValueType)
								newValue = System.Convert.ToInt64(x);
							else if (x is System.String)
								newValue = System.Int64.Parse(((System.String) x).Trim());
							else if (x is System.Boolean)
								newValue = (System.Boolean) x?((System.Int64) LONG_ONE):((System.Int64) LONG_ZERO);
							else if (x is System.IConvertible)
								newValue = ((System.IConvertible) x).ToInt64(null);
							else
								throw conversionError(x, jdbcType);
							break;
						}
					
					case JavaSql.Types.REAL: 
						{
							if (x == null)
								newValue = (System.Single) FLOAT_ZERO;
							else if (x is System.Single)
								newValue = x;
							else if (x is System.Byte)
								newValue = (System.Single)((System.Int32) ((System.Byte) x & 0xff));
							else if (x is System.ValueType)
								newValue = System.Convert.ToSingle(x);
							else if (x is System.String)
								newValue = System.Single.Parse(((System.String) x).Trim());
							else if (x is System.Boolean)
								newValue = (System.Boolean) x?((System.Single) FLOAT_ONE):((float) FLOAT_ZERO);
							else if (x is System.IConvertible)
								newValue = ((System.IConvertible) x).ToSingle(null);
							else
								throw conversionError(x, jdbcType);
							break;
						}
					
					case JavaSql.Types.FLOAT: 
					case JavaSql.Types.DOUBLE: 
						{
							if (x == null)
								newValue = (System.Double) DOUBLE_ZERO;
							else if (x is System.Double)
								newValue = x;
							else if (x is System.Byte)
								newValue = (System.Double) ((System.Int32) ((System.Byte) x & 0xff));
							else if (x is System.ValueType)
								newValue = System.Convert.ToDouble(x);
							else if (x is System.String)
								newValue = System.Double.Parse(((System.String) x).Trim());
							else if (x is System.Boolean)
								newValue = (System.Boolean) x?((System.Double) DOUBLE_ONE):((System.Double) DOUBLE_ZERO);
							else if (x is System.IConvertible)
								newValue = ((System.IConvertible) x).ToDouble(null);
							else
								throw conversionError(x, jdbcType);
							break;
						}
					
					case JavaSql.Types.DECIMAL: 
					case JavaSql.Types.NUMERIC: 
						{
							if (x == null)
								newValue = null;
							else if (x is System.Decimal)
								newValue = x;
							else if (x is System.String)
								newValue = decimal.Parse(((System.String) x), NumberStyles.Any);
							else if (x is System.Boolean)
								newValue = (System.Boolean) x?((decimal) BIG_DECIMAL_ONE):((decimal) BIG_DECIMAL_ZERO);
							else if (x is System.IConvertible)
								newValue = ((System.IConvertible) x).ToDecimal(null);
							else if (x is System.ValueType)
								newValue = new decimal(System.Convert.ToDouble(x));
							else
								throw conversionError(x, jdbcType);
							break;
						}
					
					case JavaSql.Types.DATE: 
						{
							if (x == null)
								newValue = null;
							else
							{
								// Server date holders are converted to their Java-style value
								// before the type checks below.
								if (x is TdsData.DateTimeHolder)
									x = ((TdsData.DateTimeHolder)x).toJava();
								if (x is JavaSql.Date)
									newValue = x;
								else if (x is System.DateTime)
								{
									newValue = new JavaSql.Date((DateTime)x);
								}
								else if (x is System.String)
								{
									newValue = new JavaSql.Date(System.DateTime.Parse(((System.String) x).Trim()));
								}
								else
									throw conversionError(x, jdbcType);
							}
							break;
						}
					
					case JavaSql.Types.TIMESTAMP: 
						{
							if (x == null)
								newValue = null;
							else
							{
								if (x is TdsData.DateTimeHolder)
									x = ((TdsData.DateTimeHolder)x).toJava();
								if (x is JavaSql.Timestamp)
									newValue = x;
								else if (x is System.DateTime)
								{
									newValue = new JavaSql.Timestamp((DateTime)x);
								}
								else if (x is System.String)
								{
									newValue = new JavaSql.Timestamp(System.DateTime.Parse(((System.String) x).Trim()));
								}
								else
									throw conversionError(x, jdbcType);
							}
							break;
						}

					case JavaSql.Types.TIME:
						{
							if (x == null)
							{
								newValue = null;
							}
							else
							{
								if (x is TdsData.DateTimeHolder)
								{
									x = ((TdsData.DateTimeHolder)x).toJava();
								}
								if (x is JavaSql.Time)
								{
									newValue = x;
								}
								else if (x is DateTime)
								{
									DateTime dtm = (DateTime)x;
									newValue = new JavaSql.Time(dtm);
								}
								else if (x is System.String)
								{
									newValue = new JavaSql.Time(System.DateTime.Parse(((System.String) x).Trim()));
								}
								else
									throw conversionError(x, jdbcType);
							}
							break;
						}

					case JavaSql.Types.OTHER:
						{
							newValue = x;
							break;
						}

					case JavaSql.Types.LONGVARBINARY:
					case JavaSql.Types.BLOB:
						{
							if (x == null)
							{
								newValue = null;
							}
							else
							{
								if (x is JavaSql.Blob)
								{
									newValue = x;
								}
								else if (x is System.Byte[])
								{
									newValue = new BlobImpl(callerReference, (byte[])x);
								}
								else
								{
									if (x is JavaSql.Clob)
									{
										JavaSql.Clob clob = (JavaSql.Clob) x;
										// Unlike the BINARY case, the clob length is cast to int
										// without the int.MaxValue check.
										x = clob.getSubString(1, (int) clob.length());
									}
									if (x is System.String)
									{
										BlobImpl blobObj = new BlobImpl(callerReference);
										String value_Renamed = ((System.String) x);

										if (charSet == null)
										{
											charSet = "ISO-8859-1";
										}

										try
										{
											blobObj.setBytes(1, System.Text.Encoding.GetEncoding(charSet).GetBytes(value_Renamed));
										}
										catch (System.ArgumentException use)
										{
											blobObj.setBytes(1, SupportClassNTDS.ToByteArray(value_Renamed));
										}
										newValue = blobObj;
									}
									else
										throw conversionError(x, jdbcType);
								}
							}
							break;

						}
					
					case JavaSql.Types.LONGVARCHAR:
					case JavaSql.Types.CLOB:
						{
							if (x == null)
							{
								newValue = null;
							}
							else
							{
								if (x is JavaSql.Clob)
								{
									newValue = x;
								}
								else
								{
									if (x is JavaSql.Blob)
									{
										JavaSql.Blob blob = (JavaSql.Blob) x;
										// Blob bytes are decoded below with the character set,
										// defaulting to ISO-8859-1.
										x = blob.getBytes(1, (int) blob.length());
									}
									else if (x is decimal)
									{
										decimal dec = (decimal)x;
										x = dec.ToString("G");
									}
									else if (x is bool)
									{
										bool b = (bool)x;
										x = (b)?"1":"0";
									}
									else if (!(x is System.Byte[]))
									{
										x = x.ToString();
									}
									if (x is System.Byte[])
									{
										ClobImpl clobObj = new ClobImpl(callerReference);
										System.Byte[] bytes = ((System.Byte[]) x);
										if (charSet == null)
										{
											charSet = "ISO-8859-1";
										}
										
										try
										{
											clobObj.setString(1, System.Text.Encoding.GetEncoding(charSet).GetString(bytes));
										}
										catch (System.ArgumentException use)
										{
											clobObj.setString(1, new String(SupportClassNTDS.ToCharArray(bytes)));
										}
										newValue = clobObj;
									}
									else if (x is System.String)
									{
										newValue = new ClobImpl(callerReference, ((System.String) x));
									}
									else
										throw conversionError(x, jdbcType);
								}
							}
							break;
						}
					
					case JavaSql.Types.GUID:
						{
							if (x == null)
							{
								newValue = null;
							}
							else if (x is UniqueIdentifier)
							{
								newValue = x;
							}
							else if (x is System.Guid)
							{
								newValue = UniqueIdentifier.FromGuid((System.Guid)x);
							}
							else if (x is System.String)
							{
								// The string must be a format System.Guid accepts, or a
								// FormatException is reported as a bad number.
								newValue = UniqueIdentifier.FromGuid(new System.Guid(((System.String)x)));
							}
							else
								throw conversionError(x, jdbcType);
							break;
						}
				}
				
				return newValue;
			}
			catch (System.FormatException e)
			{
				throw new JavaSql.SQLException(Messages.getString("error.convert.badnumber", getJdbcTypeName(jdbcType)), "22000");
			}
		}

		/// <summary> Creates the exception reported when a value cannot be converted to a JDBC type.</summary>
		private static JavaSql.SQLException conversionError(Object x, int jdbcType)
		{
			return new JavaSql.SQLException(Messages.getString("error.convert.badtypes", x.GetType().FullName, getJdbcTypeName(jdbcType)), "22005");
		}
		
		/// <summary> Get the JDBC type for a Java class.
		/// 
		/// </summary>
		/// <param name="val"> The Java Object representing a class.
		/// </param>
		/// <returns> The JDBC type value as defined in java.sql.Types.
		/// </returns>
		internal static int getJdbcType(System.Object val)
		{
			if (val == null)
			{
				return JavaSql.Types.NULL;
			}
			
			// Only exact runtime types are matched, so a subclass of a mapped type is reported as
			// JAVA_OBJECT.
			System.Object jdbcType = typeMap[val.GetType()];
			return (jdbcType == null)?JavaSql.Types.JAVA_OBJECT:((System.Int32) jdbcType);
		}
		
		/// <summary> Get the SQL Server data type name for a named JDBC type.
		/// 
		/// </summary>
		/// <param name="jdbcType"> The JDBC type value as defined in java.sql.Types.
		/// </param>
		/// <returns> The SQL Server type name as a <code>String</code>.
		/// </returns>
		internal static String getJdbcTypeName(int jdbcType)
		{
			switch (jdbcType)
			{
				
				case JavaSql.Types.BIGINT: 
					return "BIGINT";
				
				case JavaSql.Types.BINARY: 
					return "BINARY";
				
				case JavaSql.Types.BIT: 
					return "BIT";

				case JavaSql.Types.BOOLEAN:
					return "BOOLEAN";

				case JavaSql.Types.CHAR: 
					return "CHAR";

				case JavaSql.Types.DATALINK:
					return "DATALINK";
				
				case JavaSql.Types.DECIMAL: 
					return "DECIMAL";
				
				case JavaSql.Types.DOUBLE: 
					return "DOUBLE";
				
				case JavaSql.Types.FLOAT: 
					return "FLOAT";
				
				case JavaSql.Types.INTEGER: 
					return "INTEGER";
				
				case JavaSql.Types.LONGVARBINARY: 
					return "LONGVARBINARY";
				
				case JavaSql.Types.LONGVARCHAR: 
					return "LONGVARCHAR";
				
				case JavaSql.Types.NULL: 
					return "NULL";
				
				case JavaSql.Types.NUMERIC: 
					return "NUMERIC";
				
				case JavaSql.Types.OTHER: 
					return "OTHER";
				
				case JavaSql.Types.REAL: 
					return "REAL";
				
				case JavaSql.Types.SMALLINT: 
					return "SMALLINT";
				
				case JavaSql.Types.TINYINT: 
					return "TINYINT";

				case JavaSql.Types.VARBINARY: 
					return "VARBINARY";
				
				case JavaSql.Types.VARCHAR: 
					return "VARCHAR";

				case JavaSql.Types.DATE: 
					return "DATE";

				case JavaSql.Types.TIME: 
					return "TIME";

				case JavaSql.Types.TIMESTAMP: 
					return "TIMESTAMP";

				case JavaSql.Types.JAVA_OBJECT:
					return "JAVA_OBJECT";
				
				case JavaSql.Types.ARRAY: 
					return "ARRAY";
				
				case JavaSql.Types.BLOB: 
					return "BLOB";
				
				case JavaSql.Types.CLOB: 
					return "CLOB";
				
				case JavaSql.Types.DISTINCT: 
					return "DISTINCT";
				
				case JavaSql.Types.REF: 
					return "REF";
				
				case JavaSql.Types.STRUCT:
					return "STRUCT";

				case JavaSql.Types.GUID:
					return "GUID";
				
				// Code 2007 has no named constant here and is reported as TIMESTAMP.
				case 2007: 
					return "TIMESTAMP";
				
				case JavaSql.Types.UINT64:
					return "UINT64";
				
				
				default: 
					return "ERROR";
					
			}
		}
		
		/// <summary> Get the Java class name for a jdbcType.
		/// 
		/// </summary>
		/// <param name="jdbcType"> The JDBC type value as defined in java.sql.Types.
		/// </param>
		/// <returns> The Java class name as a <code>String</code>.
		/// </returns>
		internal static String getClassName(int jdbcType)
		{
			switch (jdbcType)
			{
				
				case JavaSql.Types.BIT: 
				case JavaSql.Types.BOOLEAN: 
					
					return "java.lang.Boolean";
				
				case JavaSql.Types.TINYINT: 
				case JavaSql.Types.SMALLINT: 
				case JavaSql.Types.INTEGER: 
					
					return "java.lang.Integer";
				
				case JavaSql.Types.BIGINT: 
					return "java.lang.Long";
				
				case JavaSql.Types.NUMERIC: 
				case JavaSql.Types.DECIMAL: 
					
					return "java.math.BigDecimal";
				
				case JavaSql.Types.REAL: 
					return "java.lang.Float";
				
				case JavaSql.Types.FLOAT: 
				case JavaSql.Types.DOUBLE: 
					
					return "java.lang.Double";
					
				case JavaSql.Types.CHAR: 
				case JavaSql.Types.VARCHAR: 
					
					return "java.lang.String";
				
				case JavaSql.Types.BINARY: 
				case JavaSql.Types.VARBINARY: 
					
					return "[B";
				
				case JavaSql.Types.LONGVARBINARY: 
				case JavaSql.Types.BLOB: 
					return "Telerik.OpenAccess.RT.sql.Blob";
				
				case JavaSql.Types.LONGVARCHAR: 
				case JavaSql.Types.CLOB: 
					return "Telerik.OpenAccess.RT.sql.Clob";
				
				case JavaSql.Types.DATE: 
					return "Telerik.OpenAccess.RT.sql.Date";
				
				case JavaSql.Types.TIME: 
					return "Telerik.OpenAccess.RT.sql.Time";
				
				case JavaSql.Types.TIMESTAMP: 
					return "Telerik.OpenAccess.RT.sql.Timestamp";
					
				default: 
					return "java.lang.Object";
					
			}
		}
		
		private static void  Append(StringBuilder buf, System.DateTime dtv, bool da, bool ti)
		{
			if (da)
			{
				long y10K = dtv.Year;
				// Only years 1753 to 9999 are accepted; the date is written as one yyyymmdd
				// number, e.g. 2004-03-07 gives 20040307.
				if (y10K < 1753 || y10K > 9999)
				{
					throw new JavaSql.SQLException(Messages.getString("error.datetime.range"), "22003");
				}
				y10K *= 10000L;
				y10K += dtv.Month * 100L;
				y10K += dtv.Day;
				buf.Append(y10K);
			}
			if (ti)
			{
				// Each time part is padded to two digits, giving hh:mm:ss.
				int h = dtv.Hour;
				if (h < 10)
				{
					buf.Append('0');
				}
				buf.Append(h);
				buf.Append(':');
				h = dtv.Minute;
				if (h < 10)
				{
					buf.Append('0');
				}
				buf.Append(h);
				buf.Append(':');
				h = dtv.Second;
				if (h < 10)
				{
					buf.Append('0');
				}
				buf.Append(h);
			}
		}
		
		/// <summary> Embed a data value into a SQL statement.
		/// <p>
		/// <b>Note:</b> For now it is an error to pass binary LOBS or Stream
		/// implementations. Any input values must be cast to valid JDBC
		/// data types before passing them to this method.
		/// 
		/// </summary>
		/// <param name="buf"> The statement to append the value to.
		/// </param>
		/// <param name="val"> The value to embed.
		/// </param>
		/// <throws>  SQLException If an error occurs converting the value or the </throws>
		/// <summary>         value can not be represented as a literal. 
		/// </summary>
		internal static void embedData(StringBuilder buf, Object val, bool isUnicode, int tdsVersion)
		{
			// NB. This method does not have to handle out params
			
			// It is not strictly necessary to have a leading space
			// but it can prevent unwanted tokenisation of a
			// parameter mark ('?') adjacent to a previous keyword
			// or reserved word e.g. "ELSE?" or "THEN?".
			buf.Append(' ');
			
			if (val == null)
			{
				buf.Append("NULL ");
				return;
			}
			
			// Convert LOBs to something printable
			if (val is Telerik.OpenAccess.RT.sql.Blob)
			{
				Telerik.OpenAccess.RT.sql.Blob blob = (Telerik.OpenAccess.RT.sql.Blob) val;
				val = blob.getBytes(1, (int)blob.length());
			}
			else if (val is Telerik.OpenAccess.RT.sql.Clob)
			{
				Telerik.OpenAccess.RT.sql.Clob clob = (Telerik.OpenAccess.RT.sql.Clob) val;
				val = clob.getSubString(1, (int)clob.length());
			}
			
			if (val is System.Byte[])
			{
				System.Byte[] bytes = (System.Byte[]) val;
				int len = bytes.Length;
				// Always true for an array; an empty array still emits "0x".
				if (len >= 0)
				{
					// NB, TDS spec says no unicode prefix for binary parameters
					buf.Append('0').Append('x');
					// An empty binary value becomes "0x00" on servers older than TDS 7.0 and "0x"
					// otherwise.
					if (len == 0 && tdsVersion < TdsConst.TDS70)
					{
						//
						// In theory blank hex constant should be legal
						// in practice TDS 4.2 servers do not like it.
						buf.Append('0').Append('0');
					}
					else
					{
						for (int i = 0; i < len; i++)
						{
							int b = bytes[i] & 0xff;
							buf.Append(hex[b >> 4]);
							buf.Append(hex[b & 0x0f]);
						}
					}
				}
			}
			else if (val is System.String)
			{
				System.String str = (System.String) val;
				int len = str.Length;
				if (isUnicode)
					buf.Append('N');
				buf.Append('\'');
				for (int i = 0; i < len; i++)
				{
					char ch = str[i];
					// Every quote is doubled, so a pair in the input is emitted as four quotes.
					if (ch == '\'')
					{
						buf.Append('\'');
					}
					buf.Append(ch);
				}
				buf.Append('\'');
			}
			else if (val is Telerik.OpenAccess.RT.sql.Date)
			{
				DateTime dtv = ((Telerik.OpenAccess.RT.sql.Date) val).DateTimeValue;
				// Create string data value
				buf.Append('\'');
				Append(buf, dtv, true, false);
				buf.Append('\'');
			}
			else if (val is Telerik.OpenAccess.RT.sql.Time)
			{
				DateTime dtv = ((Telerik.OpenAccess.RT.sql.Time) val).DateTimeValue;
				buf.Append('\'');
				Append(buf, dtv, false, true);
				buf.Append('\'');
			}
			else if (val is System.DateTime)
			{
				DateTime dtv = (DateTime) val;
				buf.Append('\'');
				Append(buf, dtv, true, false);
				buf.Append(' ');
				Append(buf, dtv, false, true);
				buf.Append('.');
				// Milliseconds are left-padded to three digits, e.g. 5 becomes "005" and 42
				// becomes "042".
				int y = dtv.Millisecond;
				if (y < 100)
				{
					buf.Append('0');
				}
				if (y < 10)
				{
					buf.Append('0');
				}
				buf.Append(y);
				buf.Append('\'');
			}
			else if (val is System.Boolean)
			{
				bool sw = (Boolean) val;
				buf.Append(sw?'1':'0');
			}
			else if (val is decimal)
			{
				decimal num = (decimal) val;
				String str = num.ToString("G");

				int maxPrecision = 0;
				switch (tdsVersion)
				{
					case TdsData.TDS42:
					case TdsData.TDS70: 
						maxPrecision = 28;
						break;

					default: 
						maxPrecision = 38;
						break;
					 
				}

				// The sign and decimal point do not count towards precision, so each one widens
				// the allowed string length by one.
				if (str[0] == '-')
					maxPrecision++;
				if (str.IndexOf('.') >= 0)
					maxPrecision++;

				// Excess digits are cut off, not rounded; with a 28 digit limit a 30 digit integer
				// keeps only its first 28 digits, changing its magnitude.
				if (str.Length > maxPrecision)
					buf.Append(str.Substring(0, maxPrecision));
				else
					buf.Append(str);
			}
			else
				buf.Append(val.ToString());
			
			// Trailing space keeps the literal from merging with the token that follows the
			// marker.
			buf.Append(' ');
		}

		/// <summary> Build the key used to cache a prepared statement.</summary>
		/// <param name="sql"> The SQL statement text.
		/// </param>
		/// <param name="paramInfos"> The statement parameters.
		/// </param>
		/// <param name="serverType"> The server type.
		/// </param>
		/// <param name="catalog"> The current catalog.
		/// </param>
		/// <returns> The statement key as a <code>String</code>.
		/// </returns>
		internal static String getStatementKey(String sql, ParamInfo[] paramInfos, int serverType, String catalog)
		{
			// The capacity is a hint of ten characters per parameter type; catalog and sql must be
			// non-null.
			StringBuilder key = new StringBuilder(sql.Length + catalog.Length + 10 * paramInfos.Length);
			key.Append(catalog);
			key.Append(sql);
			// For server type 2 the parameter SQL types are left out, so the key is just catalog
			// plus statement text.
			if (serverType != 2)
			{
				for (int i = 0; i < paramInfos.Length; i++)
				{
					key.Append(paramInfos[i].sqlType);
				}
			}
			return key.ToString();
		}

		/// <summary> Build the list of parameter definitions for a parameterised statement.</summary>
		/// <param name="parameters"> The statement parameters.
		/// </param>
		/// <returns> The parameter definitions as a <code>String</code>.
		/// </returns>
		internal static String getParameterDefinitions(ParamInfo[] parameters)
		{
			StringBuilder sql = new StringBuilder(parameters.Length * 15);
			for (int i = 0; i < parameters.Length; i++)
			{
				// Unnamed parameters are given the same @P index naming used by
				// substituteParamMarkers, so definitions and statement text agree.
				if (parameters[i].name == null)
				{
					sql.Append("@P");
					sql.Append(i);
				}
				else
				{
					sql.Append(parameters[i].name);
				}
				sql.Append(' ');
				sql.Append(parameters[i].sqlType);
				// Commas go only between definitions, so an empty list yields an empty string.
				if (i + 1 < parameters.Length)
				{
					sql.Append(',');
				}
			}
			return sql.ToString();
		}

		/// <summary> Replace the parameter markers in a statement with named parameters @P0, @P1...</summary>
		/// <param name="sql"> The SQL statement text.
		/// </param>
		/// <param name="list"> The statement parameters.
		/// </param>
		/// <returns> The statement with named parameters.
		/// </returns>
		internal static String substituteParamMarkers(String sql, ParamInfo[] list)
		{
			char[] buf = new char[sql.Length + list.Length * 7];
			int bufferPtr = 0;
			int start = 0;
			StringBuilder number = new StringBuilder(4);
			for (int i = 0; i < list.Length; i++)
			{
				int pos = list[i].markerPos;
				// A negative marker position means "no marker" and is skipped.
				if (pos >= 0)
				{
					// Each marker is replaced by " @P" plus the list index and a trailing space,
					// so "?" becomes " @P12 " for index 12; the buffer reserves 7 extra chars per
					// marker, enough for indexes up to 999 before the array overflows.
					SupportClassNTDS.GetCharsFromString(sql, start, pos, buf, bufferPtr);
					bufferPtr += pos - start;
					// The character at pos is the marker itself; it is dropped by restarting the
					// copy one past it.
					start = pos + 1;
					buf[bufferPtr++] = ' ';
					buf[bufferPtr++] = '@';
					buf[bufferPtr++] = 'P';
					number.Length = 0;
					number.Append(i);
					for (int j = 0; j < number.Length; j++)
					{
						// The digits are written at bufferPtr + j without advancing bufferPtr,
						// which is moved once afterwards by the digit count.
						buf[bufferPtr + j] = number[j];
					}
					bufferPtr += number.Length;
					buf[bufferPtr++] = ' ';
				}
			}
			// Copies whatever follows the last substituted marker; when the last marker is the
			// final character nothing remains.
			if (start < sql.Length)
			{
				SupportClassNTDS.GetCharsFromString(sql, start, sql.Length, buf, bufferPtr);
				bufferPtr += sql.Length - start;
			}
			return new String(buf, 0, bufferPtr);
		}

		/// <summary> Replace the parameter markers in a statement with the literal parameter values.</summary>
		/// <param name="sql"> The SQL statement text.
		/// </param>
		/// <param name="list"> The statement parameters.
		/// </param>
		/// <param name="tdsVersion"> The TDS protocol version.
		/// </param>
		/// <returns> The statement with embedded values.
		/// </returns>
		/// <throws>  SQLException If a parameter is not set or can not be read. </throws>
		internal static String substituteParameters(String sql, ParamInfo[] list, int tdsVersion)
		{
			int len = sql.Length;
			for (int i = 0; i < list.Length; i++)
			{
				// Return values and output parameters may be left unset; any other unset parameter
				// aborts substitution before anything is built.
				if (!list[i].isRetVal && !list[i].isSet && !list[i].isOutput)
				{
					throw new JavaSql.SQLException(Messages.getString("error.prepare.paramnotset", System.Convert.ToString(i + 1)), "07000");
				}
				Object value = list[i].value_Renamed;
				// Stream values are read once here and written back into the parameter, so the
				// second loop and embedData only see a string or bytes.
				if (value is System.IO.Stream || value is System.IO.StreamReader)
				{
					try
					{
						if (list[i].jdbcType == JavaSql.Types.LONGVARCHAR || list[i].jdbcType == JavaSql.Types.CLOB)
						{
							value = list[i].getString("US-ASCII");
						}
						else
						{
							value = list[i].getBytes("US-ASCII");
						}
						list[i].value_Renamed = value;
					}
					catch (System.IO.IOException e)
					{
						throw new JavaSql.SQLException(Messages.getString("error.generic.ioerror", e.Message), "HY000");
					}
				}
				// The length estimate is only a StringBuilder capacity hint: string length plus
				// quotes and prefix, two hex digits per byte plus "0x", or a flat 32 for other
				// values.
				if (value is System.String)
				{
					len += ((System.String) value).Length + 5;
				}
				else if (value is System.Byte[])
				{
					len += ((System.Byte[]) value).Length * 2 + 4;
				}
				else
				{
					len += 32;
				}
			}
			StringBuilder buf = new StringBuilder(len + 16);
			int start = 0;
			for (int i = 0; i < list.Length; i++)
			{
				int pos = list[i].markerPos;
				// Markers must be in ascending position order; Substring throws if a later
				// parameter's position precedes start.
				if (pos >= 0)
				{
					buf.Append(sql.Substring(start, list[i].markerPos - start));
					start = pos + 1;
					// The N prefix is only requested for TDS 7.0 and later, and only for
					// parameters flagged as Unicode.
					embedData(buf, list[i].value_Renamed, tdsVersion >= TdsData.TDS70 && list[i].isUnicode, tdsVersion);
				}
			}
			if (start < sql.Length)
			{
				buf.Append(sql.Substring(start));
			}
			return buf.ToString();
		}
		
		/// <summary> Convert character string encoding.</summary>
		/// <param name="cs"> The character set name.
		/// </param>
		/// <param name="value"> The string to encode into bytes.
		/// </param>
		/// <returns> The encoded string as a <code>byte[]</code>.
		/// </returns>
		internal static byte[] encodeString(String cs, String value)
		{
			try
			{
				return System.Text.Encoding.GetEncoding(cs).GetBytes(value);
			}
			catch (System.ArgumentException e)
			{
				return SupportClassNTDS.ToByteArray(value);
			}
		}
		
		/// <summary> Returns the SQL exception unchanged; the cause is not attached.
		/// 
		/// </summary>
		/// <param name="sqle"> The SQL exception.
		/// </param>
		/// <param name="cause"> A nested Exception or Error.
		/// </param>
		/// <returns> The SQL exception.
		/// </returns>
		public static JavaSql.SQLException linkException(JavaSql.SQLException sqle, System.Exception cause)
		{
				return sqle;
		}
		
		/// <summary> Static method for getting the connection from a client reference.</summary>
		internal static ConnectionJDBC2 getConnection(Object callerReference)
		{
			if (callerReference == null)
				throw new System.ArgumentException("callerReference cannot be null.");

			JavaSql.Connection conn;
			try
			{
				if (callerReference is ConnectionJDBC2)
				{
					conn = (ConnectionJDBC2)callerReference;
				}
				else if (callerReference is Telerik.OpenAccess.RT.sql.Statement)
				{
					conn = ((Telerik.OpenAccess.RT.sql.Statement)callerReference).getConnection();
				}
				else if (callerReference is Telerik.OpenAccess.RT.sql.ResultSet)
				{
					conn = ((Telerik.OpenAccess.RT.sql.ResultSet)callerReference).getStatement().getConnection();
				}
				else
				{
					throw new System.ArgumentException("callerReference is invalid.");
				}
			}
			catch (Exception e)
			{
				// Any failure, including the invalid-reference ArgumentException, is rethrown as a
				// SystemException carrying only the message.
				throw new System.SystemException(e.Message);
			}

			return (ConnectionJDBC2)conn;
		}
		
		//*** JDK 1.4 simulator methods ***//
		public static float intBitsToFloat(int bits)
		{
			// Sign bit
			int s = ((bits & int.MinValue) != 0)?- 1:1;
			// Exponent bits
			int e = (bits & 0x7f800000) >> 23;
			// Mantissa bits
			int m = bits & 0x7fffff;
			
			/*
			* Excluding numbers that don't map to
			* real numbers (NaN or infinity)
			*/
			switch (e)
			{
				
				// Exponent 0 means zero or a subnormal value, m × 2^-149 with no implicit leading
				// bit.
				case 0:  {
						// Map a floating point zero
						if (m == 0)
							return s * FLOAT_ZERO;
						
						// Map subnormal number
						return (float) (s * m * System.Math.Pow(2, -149));
					}
				
				// Exponent 255 means infinity when the mantissa is zero, otherwise NaN.
				case 255:  {
						if (m == 0)
						{
							// Map to infinity
							if (s == 1)
								return System.Single.PositiveInfinity;
							else
								return System.Single.NegativeInfinity;
						}
						else
						{
							// Map to Not a Number
							return System.Single.NaN;
						}
					}
			}
			
			// Map floating point number
			m |= 0x800000;
			// Normal values put back the implicit leading bit, value = m × 2^(e-150), which equals
			// 1.m × 2^(e-127) with 23 mantissa bits.
			return (float) (s * m * System.Math.Pow(2, e - 150));
		}
		
		/// <summary> Re-implemented to support JDK 1.1.

		/// </summary>
		/// <param name="bits">
		/// </param>
		/// <returns> The long representation.
		/// </returns>
		public static double longBitsToDouble(long bits)
		{
			// Sign bit
			long s = ((bits & long.MinValue) != 0)?- 1:1;
			// Exponent bits
			long e = (long) ((bits & 0x7ff0000000000000L) >> 52);
			// Mantissa bits
			long m = bits & 0xfffffffffffffL;
			
			/*
			* Excluding numbers that don't map to real numbers
			* (NaN or infinity)
			*/
			switch (System.Math.Abs(e))
			{
				
				case 0:  {
						// Map a floating point zero
						if (m == 0)
							return s * DOUBLE_ZERO;
						
						// Map subnormal number
						return s * m * System.Math.Pow(2, - 1074);
					}
				
				case 2047:  {
						if (m == 0)
						{
							// Map to infinity
							if (s == 1)
								return System.Double.PositiveInfinity;
							else
								return System.Double.NegativeInfinity;
						}
						else
						{
							// Map to Not a Number
							return System.Double.NaN;
						}
					}
			}
			
			// Map floating point number
			double mantissa = (double) m / 4503599627370496D;
			// The mantissa is divided by 2^52 to give the fraction after the implicit 1, e.g. bits
			// 0x3FF0000000000000 give 1.0 × 2^0 = 1.
			return s * (1.0D + mantissa) * System.Math.Pow(2, e - 1023);
		}
		
		/// <summary> Re-implemented to support JDK 1.1.

		/// </summary>
		/// <param name="f">
		/// </param>
		/// <returns>
		/// </returns>
		public static bool isNaN(double f)
		{
			// NaN is the only value not equal to itself.
			return !(f == f);
		}
		
		/// <summary> Re-implemented to support JDK 1.1.

		/// </summary>
		/// <param name="f">
		/// </param>
		/// <returns>
		/// </returns>
		public static bool isNaN(float f)
		{
			return !(f == f);
		}
		
		internal static bool __isNegativeZero(double d)
		{
			// Only -0.0 gives negative infinity when 1 is divided by it.
			return System.Double.IsNegativeInfinity(1.0D / d);
		}
		
		public static long doubleToLong(double d)
		{
			if (isNaN(d))
				return LONG_ZERO;
			
			// Map +- Infinity
			if (d >= System.Int64.MaxValue)
				return System.Int64.MaxValue;
			else if (d <= System.Int64.MinValue)
				return System.Int64.MinValue;
			
			return (long) d;
		}
		
		public static long doubleToLongBits(double d)
		{
			// NaN special case
			if (isNaN(d))
				return 0x7ff8000000000000L;
			
			// Infinity special cases
			if (System.Double.IsPositiveInfinity(d))
				return 0x7ff0000000000000L;
			
			if (System.Double.IsNegativeInfinity(d))
				return unchecked((long) 0xfff0000000000000L);
			
			// Zero special case
			if (d == 0)
			{
				if (__isNegativeZero(d))
					return System.Int64.MinValue;
				else
					return 0;
			}
			
			// Set sign bits
			long s;
			if (d > 0)
				s = LONG_ZERO;
			else
			{
				s = System.Int64.MinValue;
				d = - d;
			}
			
			// Normalize d
			double n = d;
			long e = LONG_ZERO;
			// Halving or doubling until 1 <= d < 2 counts the binary exponent, e.g. 12.0 halves
			// three times to 1.5 with e = 3.
			while (d >= DOUBLE_ONE + DOUBLE_ONE)
			{
				d = (d / 2);
				e++;
			}
			while (d < DOUBLE_ONE)
			{
				d = (d * 2);
				e += - 1;
			}
			
			// Move exponent bits
			e += 1023;
			// Exponents below the normal range are clamped to 0, the subnormal encoding.
			if (e < 0)
				e = 0;
			e <<= 52;
			
			// Normalize denormalized numbers
			long mant;
			// Values at or below 2^-1022 are scaled by 2^1074 so that their integer part is the
			// raw mantissa.
			if (n <= System.Math.Pow(2, - 1022))
			{
				for (int i = 0; i < 1022 + 52; i++)
				{
					n *= 2;
				}
				mant = doubleToLong(n);
			}
			else
				mant = 0xfffffffffffffL & doubleToLong(d * System.Math.Pow(2, 52));
			
			return s | e | mant;
		}
		
		public static int doubleToInt(double d)
		{
			if (isNaN(d))
				return 0;
			
			// Map +- Infinity
			if (d >= System.Int32.MaxValue)
				return System.Int32.MaxValue;
			else if (d <= System.Int32.MinValue)
				return System.Int32.MinValue;
			
			return (int) d;
		}
		
		public static int floatToIntBits(float f)
		{
			// NaN special case
			if (isNaN(f))
				return 0x7fc00000;
			
			// Infinity special cases
			if (System.Single.IsPositiveInfinity(f))
				return 0x7f800000;
			if (System.Single.IsNegativeInfinity(f))
				return unchecked((int) (0xff800000));
			
			// Zero special case
			if (f == 0)
			{
				// Dividing 1 by the zero gives negative infinity only for -0.0f, which sets only
				// the sign bit.
				if (System.Single.IsNegativeInfinity(1.0f / f))
					return System.Int32.MinValue;
				else
					return 0;
			}
			
			// Set sign bits
			int s;
			if (f > 0)
				s = 0;
			else
			{
				s = System.Int32.MinValue;
				f = - f;
			}
			
			// Normalize
			double n = f;
			int e = 0;
			// As for doubles: 1 <= f < 2 after normalising, e.g. 6.0f becomes 1.5 with e = 2,
			// biased to 129.
			while (f >= 2)
			{
				f = (float) (f / 2);
				e++;
			}
			while (f < 1)
			{
				f = (float) (f * 2);
				e += - 1;
			}
			
			// Move exponent bits
			e += 127;
			if (e < 0)
				e = 0;
			e <<= 23;
			
			// Normalize denormalized numbers
			int mant;
			// Values at or below 2^-126 are scaled by 2^149 to get the subnormal mantissa; n keeps
			// the unnormalised input for this test.
			if (n <= System.Math.Pow(2, - 126))
			{
				n *= System.Math.Pow(2, 126 + 23);
				mant = doubleToInt(n);
			}
			else
				mant = 0x7fffff & doubleToInt(f * System.Math.Pow(2, 23));

			return s | e | mant;
		}
	}
}
