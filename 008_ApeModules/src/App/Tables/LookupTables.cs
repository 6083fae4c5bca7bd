/*
 * Declares process-wide static integer arrays, two-dimensional tables and a list of such tables.
 * The readonly fields can only be set by this class's static initialization, while MatrixList is a
 * mutable static field.
 */
using System.Collections.Generic;

namespace App.Tables
{
	internal class LookupTables
	{
		public static readonly int[] LowIndexTable;
		public static readonly int[] HighIndexTable;
		public static readonly int[] OffsetTable;
		public static readonly int[] LengthTable;
		public static readonly int[] ShiftTable;
		public static readonly int[] MaskTable;
		public static readonly int[] WidthTable;
		public static List<int[,]> MatrixList;
		public static readonly int[,] MatrixA;
		public static readonly int[,] MatrixB;
		public static readonly int[,] MatrixC;
		public static readonly int[,] MatrixD;
		public static readonly int[,] MatrixE;
		public static readonly int[,] MatrixF;
		public static readonly int[,] MatrixG;
		public static readonly int[,] MatrixH;
	}
}
