/*
 * Formats an array as "(a, b, c)" using each element's default string conversion, or returns
 * "null" for a null array.
 */
using System.Text;


namespace SelroVan
{
	public static class ArrayUtils
	{
		public static string ToString<T>(T[] array)
		{
			if (array == null)
			{
				return "null";
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("(");
			for (int i = 0; i < array.Length; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.Append(array[i]);
			}
			sb.Append(")");
			return sb.ToString();
		}
	}
}
