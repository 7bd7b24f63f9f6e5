/*
 * Describes torque wrench types and builds their display names and torque ranges from parallel
 * tables indexed by the WrenchType value 0 to 9. Each table holds one entry per size: the minimum
 * torque in Nm, lbf-ft and lbf-in, and the maximum and default extension length. The maximum
 * torque is always ten times the minimum. Static helpers convert between sizes, type names and
 * WrenchSize, and GetFixedType maps each 765 type onto the 766 type of the same size so it can
 * index the tables.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ControllerCore766
{
	public class Wrench
	{
		public const WrenchType WrenchTypeMax = WrenchType.Wrench766_100;

		public enum WrenchModel
		{
			Unknown = 0,
			Manoskop765 = 1,
			Manoskop766 = 2,
		};
		private const string ModelNameShort = "W";

		public enum WrenchSize
		{
			Unknown = -1,
			Size_1 = 0,
			Size_2 = 1,
			Size_4 = 2,
			Size_6 = 3,
			Size_10 = 4,
			Size_20 = 5,
			Size_40 = 6,
			Size_65 = 7,
			Size_80 = 8,
			Size_100 = 9,
		};
		private static WrenchSize[] wrenchSizesArray = new WrenchSize[]
		{
			WrenchSize.Size_1, WrenchSize.Size_2, WrenchSize.Size_4, WrenchSize.Size_6, WrenchSize.Size_10,
			WrenchSize.Size_20, WrenchSize.Size_40, WrenchSize.Size_65, WrenchSize.Size_80, WrenchSize.Size_100
		};
		/// <summary>
		/// Values 0 to 9 are the 766 types and match the table indices; the 765 types are 10 to 19,
		/// exactly ten higher than the same size.
		/// </summary>
		public enum WrenchType
		{
			Unknown = -1,
			Wrench766_1 = 0,
			Wrench766_2 = 1,
			Wrench766_4 = 2,
			Wrench766_6 = 3,
			Wrench766_10 = 4,
			Wrench766_20 = 5,
			Wrench766_40 = 6,
			Wrench766_65 = 7,
			Wrench766_80 = 8,
			Wrench766_100 = 9,
			Wrench765_1 = 10,
			Wrench765_2 = 11,
			Wrench765_4 = 12,
			Wrench765_6 = 13,
			Wrench765_10 = 14,
			Wrench765_20 = 15,
			Wrench765_40 = 16,
			Wrench765_65 = 17,
			Wrench765_80 = 18,
			Wrench765_100 = 19,
			Undefined = Unknown,	// name used by GuideMaster
		}
		//										// Größe:   1	2	  4		6		10	   20		40		65		80		100
		private static double[] nmArray = new double[] { 1, 2, 4, 6, 10, 20, 40, 65, 80, 100 };
		/// <summary>
		/// Same order as nmArray: index t holds the value for WrenchType t.
		/// </summary>
		private static double[] ftlbArray = new double[] { 0.7, 1.5, 3, 4.5, 7.4, 15, 30, 48, 60, 74 };
		private static double[] inlbArray = new double[] { 9, 18, 36, 54, 90, 180, 360, 580, 720, 900 };
		private static double[] maxExtLenArray = new double[] { 94, 94, 107, 177.5, 214, 258, 328, 328, 328, 328 };
		private static double[] defaultExtLenArray = new double[] { 17.5, 17.5, 17.5, 17.5, 17.5, 25, 25, 55, 55, 55 };

		public string Name { get; set; }
		public string LongName { get; set; }
		public string FullName { get; set; }
		public string FullLongName { get; set; }
		public string Range { get; set; }
		public Constants.Units Unit { get; set; }
		public double Min { get; }
		public double Max { get; }

		public WrenchType Type { get; private set; }
		public WrenchSize Size
		{
			get
			{
				return GetSize( Type );
			}
		}

		public double MinExtLen { get; }
		public double MaxExtLen { get; }
		public double DefaultExtLen { get; }

		/// <summary>
		/// Maps a size in Nm to its 766 type; a size not in nmArray gives Unknown and so the "???"
		/// name.
		/// </summary>
		public Wrench( int size, Constants.Units unit ) : this( GetType( size ), unit )
		{
		}

		public Wrench( WrenchType type, Constants.Units unit )
		{
			Type = type;
			Unit = unit;
			int t = (int)type;
			// Types 10 to 19 fall outside the tables, so they get the "???" name and no range; map
			// them with GetFixedType first. A unit without a table (Units.Unknown) gets the same.
			if ( type == WrenchType.Unknown || t >= nmArray.Length || GetArray( unit ) == null )
			{
				Name = "???";
				FullName = "???";
			}
			else
			{
				double[] rangeArray = GetArray( unit );
				Name = String.Format( "{0}/{1}", ModelNameShort, nmArray[t] );
				LongName = String.Format( "Manoskop {0}", nmArray[t] );
				// Worked example: Wrench766_20 in Nm has t = 5, so Name is "W/20", Min 20, Max
				// 200, MaxExtLen 258 and DefaultExtLen 25; in lbf-ft, Min is 15 and Max is 150.
				Min = rangeArray[t];
				Max = Min * 10;
				Range = String.Format( "{0}-{1} {2}", Min, Max, Constants.unitCmdListGui[Unit] );
				FullName = Name + " (" + Range + ")";
				FullLongName = LongName + " (" + Range + ")";
				MinExtLen = 0.0;
				MaxExtLen = maxExtLenArray[t];
				DefaultExtLen = defaultExtLenArray[t];
			}
		}

		/// <summary>
		/// Takes the text after the first four characters as a size in Nm; if it parses as 40, the
		/// result is Wrench766_40. Only 766 types can come back, and a string shorter than five
		/// characters gives Unknown.
		/// </summary>
		public static WrenchType ParseType( string s )
		{
			if ( s.Length < 5 )
				return WrenchType.Unknown;
			return GetType( AlredorBasics.Parser.ParseInt( s.Substring( 4, s.Length - 4 ) ) );
		}

		public static WrenchModel ParseModel( string s )
		{
			// 765 is checked first, so a string that contains both numbers counts as Manoskop765.
			if ( s.Contains( "765" ) )
				return WrenchModel.Manoskop765;
			if ( s.Contains( "766" ) )
				return WrenchModel.Manoskop766;
			return WrenchModel.Unknown;
		}

		/// <summary>
		/// Wrench765_65 becomes Wrench766_65; every other value, Unknown included, is returned
		/// unchanged.
		/// </summary>
		public static WrenchType GetFixedType( WrenchType type )
		{
			switch ( type )
			{
				case WrenchType.Wrench765_1: return WrenchType.Wrench766_1;
				case WrenchType.Wrench765_2: return WrenchType.Wrench766_2;
				case WrenchType.Wrench765_4: return WrenchType.Wrench766_4;
				case WrenchType.Wrench765_6: return WrenchType.Wrench766_6;
				case WrenchType.Wrench765_10: return WrenchType.Wrench766_10;
				case WrenchType.Wrench765_20: return WrenchType.Wrench766_20;
				case WrenchType.Wrench765_40: return WrenchType.Wrench766_40;
				case WrenchType.Wrench765_65: return WrenchType.Wrench766_65;
				case WrenchType.Wrench765_80: return WrenchType.Wrench766_80;
				case WrenchType.Wrench765_100: return WrenchType.Wrench766_100;
			}
			return type;
		}

		private static WrenchType GetType( int size )
		{
			// The index in nmArray equals the 766 type value: 65 gives 7, which is Wrench766_65,
			// and 3 gives -1, which is Unknown.
			int index = Array.IndexOf( nmArray, size );
			if ( index < 0 )
				return WrenchType.Unknown;
			else
				return (WrenchType)index;

		}

		public static List<Wrench> GetWrenches( Constants.Units unit )
		{
			List<Wrench> list = new List<Wrench>();
			foreach ( WrenchType type in Enum.GetValues( typeof( WrenchType ) ) )
			{
				// Only the ten 766 types qualify; Unknown and its alias Undefined share the value
				// -1 and are left out.
				if ( type != WrenchType.Unknown && (int)type <= (int)WrenchType.Wrench766_100 )
				{
					Wrench wrench = new Wrench( type, unit );
					list.Add( wrench );
				}
			}
			return list;
		}

		public static WrenchSize GetSize( WrenchType? type )
		{
			if ( type == null )
				return WrenchSize.Unknown;
			// Reads the size from the enum name: Wrench765_40 splits into "Wrench765" and "40",
			// which gives Size_40. Unknown has no underscore and gives WrenchSize.Unknown.
			string[] split = type.ToString().Split( '_' );
			if ( split.Length != 2 )
				return WrenchSize.Unknown;
			return GetSize( AlredorBasics.Parser.ParseInt( split[1] ) );
		}

		public static string GetSizeString( WrenchType type )
		{
			if ( type != WrenchType.Unknown )
				return nmArray[(int)GetFixedType( type )].ToString();
			return "?";
		}

		public static WrenchSize GetSize( int n )
		{
			// Array.IndexOf returns -1 for a size not in nmArray, which is the value of
			// WrenchSize.Unknown, so 3 gives Unknown without a separate check.
			return (WrenchSize)Array.IndexOf( nmArray, (double)n );
		}

		public static string GetShortName( WrenchType type )
		{
			// Wrench765_100 gives "W/100"; a name without exactly one underscore gives "??".
			string[] split = type.ToString().Split( '_' );
			if ( split.Length != 2 )
				return "??";
			return ModelNameShort + "/" + split[1];
		}

		private double[] GetArray( Constants.Units unit )
		{
			// Any other unit leaves this null; the constructor then gives the "???" name.
			double[] rangeArray = null;
			switch ( unit )
			{
				case Constants.Units.Nm:
					rangeArray = nmArray;
					break;
				case Constants.Units.lbf_ft:
					rangeArray = ftlbArray;
					break;
				case Constants.Units.lbf_in:
					rangeArray = inlbArray;
					break;
			}
			return rangeArray;
		}
	}
}
