/*
 * Holds one loosely typed value that can be read back as text, a bool, a number, a date, a colour,
 * a vector, a rectangle, a tree item or a stored object, converting between kinds on demand. A
 * kind tag selects which backing field is live. Colours, vectors and rectangles all share one
 * Vector4 field, and text is cached in a string that is rebuilt lazily whenever a typed setter
 * marks it stale. Reading a typed property from a String value parses the text and, when the
 * requested type allows, switches the stored kind so later reads skip parsing. Reference objects
 * live in a collection keyed by type, written through SetValue and read through GetValue, with
 * optional loading from Unity resources using the stored text as a path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;


using UnityEngine;

namespace TorroNor
{
	/// <summary>
	/// Every typed setter ORs into isDirty when the new value differs, so the flag stays raised
	/// until copyFieldsFrom overwrites it or something outside these setters clears it.
	/// </summary>
	public class Value 
	{	
		/// <summary>
		/// Kind tag for the live backing field. Color, the vector kinds and Rect all use _vector4,
		/// while Custom marks a value last written through SetValue, for which the primitive
		/// getters fall through to their default results.
		/// </summary>
		public enum EType
		{
			String,
			Bool,
			Int,
			Float,
			DateTime,
			Color,
			Vector2,
			Vector3,
			Vector4,
			Rect,
			TreeItem,
			Custom
		}
		
		private EType type;
		/// <summary>
		/// Type that the stored text declares or was last converted to. typeof(object) means
		/// unconstrained, so the first typed read from a String value may switch the kind; a
		/// matching non-object type also lets GetValue create an instance on demand.
		/// </summary>
		private Type requestedType 		= typeof(object);
		
		/// <summary>
		/// True when _string no longer matches the typed field and ToString must rebuild it before
		/// returning.
		/// </summary>
		private bool dirtyString 		= false;
		
		private string _string			= "";
		
        /// <summary>
        /// Needed only by the TreeItem getter, which resolves a path string from the owner's root
        /// item; it must be set before that read on a String value.
        /// </summary>
        private TreeItem _owner;
		
		internal bool isDirty;
		
        /// <summary>
        /// When true, the object getters treat _string as a Resources path and load the asset if
        /// none is stored yet.
        /// </summary>
        public bool isResource       	= false;
		
		private bool    _bool;
		private int     _int;
		private float    _float;
		private DateTime _datetime;
		
		/// <summary>
		/// Shared store for Color (r,g,b,a in x,y,z,w), Vector2 (z and w zero), Vector3 (w zero),
		/// Vector4, and Rect (x, y, width, height).
		/// </summary>
		private Vector4 _vector4;
		
		private TreeItem _treeItem;
		
		/// <summary>
		/// SetValue replaces the entry found for T rather than adding a second one, so this holds
		/// one object per lookup type.
		/// </summary>
		private DTKeyedByTypeCollection<object> otherTypes;
		
		private List<System.Reflection.MethodInfo> _methodInfo = new List<System.Reflection.MethodInfo>();
		
		public System.Type SpecifiedType {
			get { return requestedType; }
		}
		
		public TreeItem Owner
		{
			set { _owner = value; }
		}
		
        /// <summary>
        /// Collects the TreeItem entries among the stored objects into a new list. It returns null,
        /// not an empty list, when no object collection has been created yet, and an empty list
        /// when one exists but holds no TreeItem.
        /// </summary>
        public IEnumerable<TreeItem> Items
        {
            get
            {
                var list = new List<TreeItem>();
                if (otherTypes != null)
                    foreach (object ti in otherTypes)
                        if (ti is TreeItem)
                            list.Add((TreeItem)ti);
                if (otherTypes != null && list != null)
                    return list;
				else
					return null;
            }
        }
		
		/// <summary>
		/// Copies without marking the receiver as changed.
		/// </summary>
		public void copyFieldsFrom(Value valueToCopyFrom)
		{
			copyFieldsFrom(valueToCopyFrom,false);
		}
		
		/// <summary>
		/// Copies only the field that the source's kind uses, so the receiver's other backing
		/// fields keep their old contents; _string is copied only for the String kind.
		/// </summary>
		public void copyFieldsFrom(Value valueToCopyFrom, bool isDirty)
		{
			this.type = valueToCopyFrom.type;
			switch(type)
			{
			case EType.String:  		this._string 			= valueToCopyFrom._string; 			break;
			case EType.Bool:  		    this._bool 				= valueToCopyFrom._bool; 			break;
			case EType.Int:  			this._int 				= valueToCopyFrom._int; 			break;
			case EType.Float:  			this._float 			= valueToCopyFrom._float; 			break;
			case EType.DateTime:  		this._datetime 			= valueToCopyFrom._datetime; 		break;
			case EType.TreeItem:  		this._treeItem 			= valueToCopyFrom._treeItem; 		break;
			case EType.Color:  			this._vector4 			= valueToCopyFrom._vector4; 		break;
			case EType.Vector2:  		this._vector4 			= valueToCopyFrom._vector4; 		break;
			case EType.Vector3:  		this._vector4 			= valueToCopyFrom._vector4; 		break;
			case EType.Vector4:  		this._vector4 			= valueToCopyFrom._vector4; 		break;
			case EType.Rect:  			this._vector4 			= valueToCopyFrom._vector4; 		break;
			}
			this.dirtyString = type != EType.String; // other types rebuild their string from the copied field
			
            // Stored objects are replaced only when the source has some; if the source has none,
            // the receiver keeps whatever objects it already held. The entries are added as they
            // are, so both values then refer to the same objects.
            if (valueToCopyFrom.otherTypes != null && valueToCopyFrom.otherTypes.Count > 0)
            {
                if (otherTypes == null)
                {
                    otherTypes = new DTKeyedByTypeCollection<object>();
                }
                else
                {
                    otherTypes.Clear();
                }

                for (int i = 0; i < valueToCopyFrom.otherTypes.Count; i++)
                {
                    otherTypes.Add(valueToCopyFrom.otherTypes[i]);
                }
            }
			
			this.requestedType 	= valueToCopyFrom.requestedType;
			// The flag is taken from the argument rather than computed, so a copy can clear an
			// earlier change mark.
			this.isDirty 		= isDirty;
			this.isResource 	= valueToCopyFrom.isResource;
		}
		
		/// <summary>
		/// Converts in place by reading each property in the current kind and writing it back,
		/// since every getter converts and every setter retags; an Int of 3 forced to Float becomes
		/// 3.0 with kind Float. Rect goes through the Vector4 property, so its kind ends as
		/// Vector4, and Custom has no case and changes nothing.
		/// </summary>
		public void ForceIntoType(EType type)
		{
			switch(type)
			{
			// Writing the text back also resets requestedType and reapplies the type-suffix split
			// done in the String setter.
			case EType.String:      String 		= String;		break;
			case EType.Bool:        Bool 		= Bool;			break;
			case EType.Int:         Int 		= Int;			break;
			case EType.Float:       Float 		= Float;		break;
			case EType.DateTime:    DateTime 	= DateTime;		break;
			case EType.Color: 		Colour 		= Colour;		break;
			case EType.Vector2: 	Vector2 	= Vector2;		break;
			case EType.Vector3: 	Vector3 	= Vector3;		break;
			case EType.Vector4: 	Vector4 	= Vector4;		break;
			case EType.Rect: 		Vector4 	= Vector4;		break;
			case EType.TreeItem: 	TreeItem 	= TreeItem;		break;
			}
		}
		
		#region Conversion

        /// <summary>
        /// Rebuilds the cached text only when a typed setter has marked it stale, then returns the
        /// cache. Kinds with no case here, String and Custom, just clear the flag and return
        /// _string as it is.
        /// </summary>
        public override string ToString()
        {
            if (dirtyString)
            {
                switch (type)
                {
                    // The item must not be null when its text is rebuilt, because its path is read
                    // from it.
                    case EType.TreeItem: 	_string = _treeItem.getPath("", true);		        break;
                    case EType.Bool: 		_string = Convert.ToString(_bool);	        break;
                    case EType.Int: 		_string = Convert.ToString(_int);	        break;
                    case EType.Float: 		_string = Convert.ToString(_float);	        break;
                    // Dates are written as the long from ToBinary, which the DateTime getter reads
                    // back with FromBinary.
                    case EType.DateTime: 	_string = Convert.ToString(_datetime.ToBinary());	break;
                    // Channels are scaled to 0–255 and truncated, so (1, 0.5, 0, 1) becomes
                    // "255,127,0,255". This is the comma form the Colour getter parses back.
                    case EType.Color:
                                            StringBuilder sbc = new StringBuilder();
                                            sbc.Append((int)(_vector4.x * 255));
                                            sbc.Append(",");
                                            sbc.Append((int)(_vector4.y * 255));
                                            sbc.Append(",");
                                            sbc.Append((int)(_vector4.z * 255));
                                            sbc.Append(",");
                                            sbc.Append((int)(_vector4.w * 255));
                                            _string = sbc.ToString();
                                            break;
                    // Components are written with default float formatting and read back by the
                    // vector getters, which split on ',' and call float.Parse.
                    case EType.Vector2:
                                            StringBuilder sbv2 = new StringBuilder();
                                            sbv2.Append(_vector4.x);
                                            sbv2.Append(",");
                                            sbv2.Append(_vector4.y);
                                            _string = sbv2.ToString();
                                            break;
                    case EType.Vector3:
                                            StringBuilder sbv3 = new StringBuilder();
                                            sbv3.Append(_vector4.x);
                                            sbv3.Append(",");
                                            sbv3.Append(_vector4.y);
                                            sbv3.Append(",");
                                            sbv3.Append(_vector4.z);
                                            _string = sbv3.ToString();
                                            break;
                    case EType.Vector4:
                                            StringBuilder sbv4 = new StringBuilder();
                                            sbv4.Append(_vector4.x);
                                            sbv4.Append(",");
                                            sbv4.Append(_vector4.y);
                                            sbv4.Append(",");
                                            sbv4.Append(_vector4.z);
                                            sbv4.Append(",");
                                            sbv4.Append(_vector4.w);
                                            _string = sbv4.ToString();
                                            break;
                    // Rect text has the same four-number form as Vector4: x, y, width, height.
                    case EType.Rect:
                                            StringBuilder sbr = new StringBuilder();
                                            sbr.Append(_vector4.x);
                                            sbr.Append(",");
                                            sbr.Append(_vector4.y);
                                            sbr.Append(",");
                                            sbr.Append(_vector4.z);
                                            sbr.Append(",");
                                            sbr.Append(_vector4.w);
                                            _string = sbr.ToString();
                                            break;
                }
                dirtyString = false;
            }

			return _string;
        }
		
		public String String
		{
			get { return ToString(); }
			// The change check runs before _string is cleared, and a null value leaves _string
			// null with kind String. Text is split only when it contains ':' and the first ':' is
			// not followed by '/' or '\\'. So "C:/maps" is kept whole, while "maps/start:Foo"
			// stores "maps/start" and looks up "Foo" as the requested type.
			set 
			{ 
				isDirty = isDirty || (this._string == null || this._string != value);
				_string = null;
				requestedType = typeof(object);
				if(value != null)
				{
					int index = value.IndexOf( ':' );
					//can't files and directories can't contain a ':' and a '/'
					if(index == -1)
						_string = value;
					else
					{
						// Only the first ':' is tested, so "C:/a:Foo" is kept whole and no type is
						// looked up.
						if(value.IndexOf( '/' ) == index + 1 || value.IndexOf( '\\' ) == index + 1)
							_string = value;
					}
					if(_string == null)
					{
						// The suffix is taken after the last ':', so only the final segment names
						// the type.
						index = value.LastIndexOf( ':' );
						string str = value.Substring( index + 1 );
						_string = value.Substring( 0, index );
						// An unknown type name is logged and leaves the value unconstrained rather
						// than failing the assignment.
						try
						{
							requestedType = TreeItem.FindType( str );
						}
						catch( Exception e )
						{
							Debug.LogError( e.Message + " : unknown type " + str + " for " + _string );
							requestedType = typeof(object);
						}
					}
				}
				// Text set here is current, so the cache is marked fresh.
				type = EType.String; 
				dirtyString = false;
			}
		}
		
		/// <summary>
		/// Non-bool kinds map to true when nonzero: ints other than 0, floats outside
		/// ±float.Epsilon, non-null items, and colours or vectors whose squared length lies outside
		/// that band. Vector4, Rect and Custom fall through to false.
		/// </summary>
		public Boolean Bool
		{
			get 
			{
				switch(type)
				{
				case EType.Bool: 		return _bool;
				case EType.Int: 		return _int != 0;
				case EType.Float: 		return !(_float > -float.Epsilon && _float < float.Epsilon);
				case EType.TreeItem: 	return _treeItem != null;
				case EType.Color:       float mag = _vector4.sqrMagnitude; 
										return !(mag > -float.Epsilon && mag < float.Epsilon);
				case EType.Vector2: 	float mag2 = _vector4.sqrMagnitude; 
										return !(mag2 > -float.Epsilon && mag2 < float.Epsilon);
				case EType.Vector3: 	float mag3 = _vector4.sqrMagnitude; 
										return !(mag3 > -float.Epsilon && mag3 < float.Epsilon);
				case EType.DateTime: 	return _datetime == System.DateTime.Now;
				case EType.String:		
										// Only text that Boolean.TryParse accepts as true gives
										// true, such as "True" or "true"; anything else, including
										// "1", gives false. When the requested type is bool or
										// unconstrained, the result is cached and the kind becomes
										// Bool.
										bool t = Boolean.TryParse(ToString(), out _bool ); 
										t = t && _bool;
										if(requestedType == typeof(bool) || requestedType == typeof(object))
										{
											requestedType = typeof(bool);
											_bool = t;
											type = EType.Bool;
										}
								        return t;
				}
				return false;
			}
			set 
			{ 
				isDirty = isDirty || _bool != value;
				_bool = value;
				type = EType.Bool;
				dirtyString = true;
			}
		}
		
		public Int32 Int
		{
			get 
			{
				switch(type)
				{
				case EType.Bool: 		return _bool ? 1 : 0;
				case EType.Int: 		return _int;
				// Floors toward negative infinity, so -1.5 gives -2.
				case EType.Float: 		return Mathf.FloorToInt( _float );
				case EType.TreeItem: 	return _treeItem == null ? 0 : _treeItem.IdHash;
				// Packs each channel as a byte, red in the top byte and alpha in the lowest, which
				// is the inverse of the Int case in Colour. Opaque red (1,0,0,1) gives 255<<24
				// plus 255, which wraps to a negative int.
				case EType.Color: 		int clr = 0;
										clr += (((int)(_vector4.x * 255)) << 24);
										clr += (((int)(_vector4.y * 255)) << 16);
										clr += (((int)(_vector4.z * 255)) << 8);
										clr += ( (int)(_vector4.w * 255) );
										return clr;
				case EType.Vector2: 	return (int)_vector4.magnitude;
				case EType.Vector3: 	return (int)_vector4.magnitude;
				// Ticks are cut down to their low 32 bits.
				case EType.DateTime: 	return (int)_datetime.Ticks;
				case EType.String:		
										// Unparseable text gives 0, and caching into the Int kind
										// follows the same rule as in the Bool getter.
										bool t = Int32.TryParse(ToString(), out _int ); 
										int r = t ? _int : 0;
										if(requestedType == typeof(int) || requestedType == typeof(object))
										{
											requestedType = typeof(int);
											_int = r;
											type = EType.Int;
										}
								        return r;
				}
				return 0;
			}
			set 
			{ 
				isDirty = isDirty || _int != value;
				_int = value;
				type = EType.Int;
				dirtyString = true;
			}
		}
		
		public float Float
		{
			get 
			{
				switch(type)
				{
				case EType.Bool: 		return _bool ? 1 : 0;
				case EType.Int: 		return (float)_int;
				case EType.Float: 		return _float;
				case EType.TreeItem: 	return _treeItem == null ? 0 : _treeItem.IdHash;
				// Colours give a weighted brightness from GetIntensity, not a packed value.
				case EType.Color: 		return GetIntensity();
				case EType.Vector2: 	return _vector4.magnitude;
				case EType.Vector3: 	return _vector4.magnitude;
				case EType.DateTime: 	return (float)_datetime.Ticks;
				case EType.String:		
										// Parsing uses the current culture's float format, and a
										// failed parse gives 0.
										bool t = float.TryParse(ToString(), out _float ); 
										float r = t ? _float : 0.0f;
										if(requestedType == typeof(float) || requestedType == typeof(object))
										{
											requestedType = typeof(float);
											_float = r;
											type = EType.Float;
										}
								        return r;
				}
				return 0.0f;
			}
			set 
			{ 
				isDirty = isDirty || _float != value;
				_float = value;
				type = EType.Float;
				dirtyString = true;
			}
		}
		
		public TreeItem TreeItem
		{
			get 
			{
				// String text is treated as a path resolved from the owner's root item, so Owner
				// must be set. Whatever getItem returns is cached as the TreeItem kind when the
				// requested type allows; other non-item kinds give null.
				switch(type)
				{
					case EType.String:		TreeItem root = _owner.RootParent;
											TreeItem t = root.getItem( _string );
											if(requestedType == typeof(TreeItem) || requestedType == typeof(object))
											{
												requestedType = typeof(TreeItem);
												_treeItem = t;
												type = EType.TreeItem;
											}
											return t;
					case EType.TreeItem: return _treeItem;
				}
				return null;
			}
			set 
			{ 
				isDirty = isDirty || _treeItem != value;
				_treeItem = value;
				type = EType.TreeItem;
				dirtyString = true;
			}
		}
		
		public DateTime DateTime
		{
			get 
			{
				switch(type)
				{
				case EType.String:
										long l;
										// Text must be the ToBinary long that ToString writes;
										// anything else gives DateTime.MinValue, as do all
										// non-date kinds.
										bool t = long.TryParse( ToString(), out l );
										DateTime r = t ? DateTime.FromBinary( l ) : DateTime.MinValue; 
										if(requestedType == typeof(DateTime) || requestedType == typeof(object))
										{
											requestedType = typeof(DateTime);
											_datetime = r;
											type = EType.DateTime;
										}
								        return r;
				case EType.DateTime: 	return _datetime;
				}
				return DateTime.MinValue;
			}
			set
			{
				isDirty = isDirty || _datetime != value;
				_datetime = value;
				type = EType.DateTime;
				dirtyString = true;
			}
		}
		
		/// <summary>
		/// Weighted sum of red, green and blue with alpha ignored; white gives 0.2989 + 0.587 +
		/// 0.114 = 0.9999.
		/// </summary>
		private float GetIntensity()
		{
            float result  = 0.0f;
            result += _vector4.x * 0.2989f;
            result += _vector4.y * 0.587f;
            result += _vector4.z * 0.114f;
			return result;
		}
		
		public Color Colour
		{
			get
			{
				switch(type)
				{
				case EType.Bool: 		return _bool ? Color.white : Color.black;
				case EType.Int: 		Color c;
										// Unpacks the layout built by the Int getter for Color,
										// one byte per channel from red in the top byte to alpha
										// in the lowest.
										c.r = ((_int >> 24) & 0xFF) / 255.0f;
										c.g = ((_int >> 16) & 0xFF) / 255.0f;
										c.b = ((_int >> 8) & 0xFF)  / 255.0f;
										c.a = ( _int & 0xFF)  / 255.0f;
										return c;
				// Floats become an opaque grey clamped to 0..1, so 1.7 gives white and -0.2 gives
				// black.
				case EType.Float: 		float fclamp = Mathf.Min( 1.0f, _float );
										fclamp = Mathf.Max( 0.0f, fclamp );
										Color c2;
										c2.r = fclamp;
										c2.g = fclamp;
										c2.b = fclamp;
										c2.a = 1.0f;
										return c2;
				case EType.TreeItem: 	return Color.black;
				case EType.Color: 		Color c4;
										c4.r = _vector4.x;
										c4.g = _vector4.y;
										c4.b = _vector4.z;
										c4.a = _vector4.w;
										return c4;
				case EType.Vector2: 	return Color.black;
				case EType.Vector3: 	Color c3;
										c3.r = _vector4.x;
										c3.g = _vector4.y;
										c3.b = _vector4.z;
										c3.a = 1.0f;
										return c3;
				case EType.DateTime: 	return Color.black;
				case EType.String:
										string str = ToString();
										// Text with at least three comma-separated parts is read
										// as 0–255 integers, and alpha defaults to opaque when a
										// fourth part is absent; Int32.Parse throws on a part that
										// is not an integer.
										string[] strClr = str.Split(',');
										if(strClr.Length >= 3)
										{
											_vector4.x = Int32.Parse( strClr[0] ) / 255.0f;
											_vector4.y = Int32.Parse( strClr[1] ) / 255.0f;
											_vector4.z = Int32.Parse( strClr[2] ) / 255.0f;
											if(strClr.Length > 3) _vector4.w = Int32.Parse( strClr[3] ) / 255.0f;
											else _vector4.w = 1.0f;
										}
										else
										{
										    // Otherwise the text is read as one hex number in the
										    // packed layout, so "00FF00FF" gives opaque green.
										    // This parse overwrites _int, and a failed parse gives
										    // transparent black.
										    bool bclr = Int32.TryParse( ToString(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out _int ); 
										    int clr = bclr ? _int : 0;
										    _vector4.x = ((clr >> 24) & 0xFF) / 255.0f;
											_vector4.y = ((clr >> 16) & 0xFF) / 255.0f;
											_vector4.z = ((clr >> 8) & 0xFF)  / 255.0f;
											_vector4.w = ( clr & 0xFF)  / 255.0f;
										}
										
										Color vclr;
										vclr.r = _vector4.x;
										vclr.g = _vector4.y;
										vclr.b = _vector4.z;
										vclr.a = _vector4.w;
										
										// The parsed channels are already in _vector4, so
										// switching the kind is enough to cache them.
										if(requestedType == typeof(Color) || requestedType == typeof(object))
										{
											requestedType = typeof(Color);
											type = EType.Color;
										}
								        return vclr;
				}
				return Color.black;
			}
			set
			{
				isDirty = isDirty || _vector4.x != value.r || _vector4.y != value.g || 
                                     _vector4.z != value.b || _vector4.w != value.a;
				_vector4.x = value.r;
				_vector4.y = value.g;
				_vector4.z = value.b;
				_vector4.w = value.a;
				type = EType.Color;
				dirtyString = true;
			}
		}
		
		public Vector3 Vector3
		{
			get
			{
				switch(type)
				{
				case EType.Bool: 		return Vector3.zero;
				case EType.Int: 		Vector3 v;
										v.x = _int;
										v.y = _int;
										v.z = _int;
										return v;
				case EType.Float: 		Vector3 v2;
										v2.x = _float;
										v2.y = _float;
										v2.z = _float;
										return v2;
				case EType.TreeItem: 	return Vector3.zero;
				case EType.Color: 		Vector3 c;
										c.x = _vector4.x;
										c.y = _vector4.y;
										c.z = _vector4.z;
										return c;
				case EType.Vector2: 	Vector3 v2v;
										v2v.x = _vector4.x;
										v2v.y = _vector4.y;
										v2v.z = 0.0f;
										return v2v;
				case EType.Vector3: 	Vector3 c3;
										c3.x = _vector4.x;
										c3.y = _vector4.y;
										c3.z = _vector4.z;
										return c3;
				case EType.DateTime: 	return Vector3.zero;
				case EType.String:
										// Text must hold at least three comma-separated floats; a
										// shorter list or a bad number throws from the indexer or
										// float.Parse. w is zeroed.
										string[] strVec = ToString().Split(',');
										_vector4 =  new Vector4( float.Parse( strVec[0] ),
																float.Parse( strVec[1] ),
																float.Parse( strVec[2] ),
																0.0f );
										Vector3 vclr;
										vclr.x = _vector4.x;
										vclr.y = _vector4.y;
										vclr.z = _vector4.z;
										
										if(requestedType == typeof(Vector3) || requestedType == typeof(object))
										{
											requestedType = typeof(Vector3);
											type = EType.Vector3;
										}
								        return vclr;
				}
				return Vector3.zero;
			}
			set
			{
				// The change check ignores w, and w is stored as 0.
				isDirty = isDirty || _vector4.x != value.x || _vector4.y != value.y || 
                                     _vector4.z != value.z;
				_vector4 = new Vector4( value.x, value.y, value.z, 0.0f );
				type = EType.Vector3;
				dirtyString = true;
			}
		}
		
		public Vector4 Vector4
		{
			get
			{
				switch(type)
				{
				case EType.Bool: 		return Vector4.zero;
				// Scalars fill all four components, so an Int of 2 gives (2,2,2,2).
				case EType.Int: 		Vector4 v;
										v.w = _int;
										v.x = _int;
										v.y = _int;
										v.z = _int;
										return v;
				case EType.Float: 		Vector4 v2;
										v2.w = _float;
										v2.x = _float;
										v2.y = _float;
										v2.z = _float;
										return v2;
				case EType.TreeItem: 	return Vector4.zero;
				// Every kind backed by _vector4 returns it unchanged, so a Vector3 reads with w 0
				// and a Color as (r,g,b,a).
				case EType.Color: 		return _vector4;
				case EType.Vector2: 	return _vector4;
				case EType.Vector3: 	return _vector4;
				case EType.Vector4: 	return _vector4;
				case EType.Rect: 	    return _vector4;
				case EType.DateTime: 	return Vector4.zero;
				case EType.String:
										// Needs four comma-separated floats, or the indexer or
										// float.Parse throws.
										string[] strVec = ToString().Split(',');
										_vector4 =  new Vector4( float.Parse( strVec[0] ),
																float.Parse( strVec[1] ),
																float.Parse( strVec[2] ),
																float.Parse( strVec[3] ) );
										
										if(requestedType == typeof(Vector4) || requestedType == typeof(object))
										{
											requestedType = typeof(Vector4);
											type = EType.Vector4;
										}
								        return _vector4;
				}
				return Vector4.zero;
			}
			set
			{
				isDirty = isDirty || _vector4 != value;
				_vector4 = value;
				type = EType.Vector4;
				dirtyString = true;
			}
		}
		
		public Rect Rect
		{
			get
			{
				switch(type)
				{
				case EType.Bool: 		return new Rect();
				case EType.Int: 		return new Rect( _int, _int, _int, _int );
				case EType.Float: 		return new Rect( _float, _float, _float, _float );
				case EType.TreeItem: 	return new Rect();
				// Backed kinds map x, y, z, w onto x, y, width, height.
				case EType.Color: 		return new Rect( _vector4.x, _vector4.y, _vector4.z, _vector4.w );
				case EType.Vector2: 	return new Rect( _vector4.x, _vector4.y, _vector4.z, _vector4.w );
				case EType.Vector3: 	return new Rect( _vector4.x, _vector4.y, _vector4.z, _vector4.w );
				case EType.Vector4: 	return new Rect( _vector4.x, _vector4.y, _vector4.z, _vector4.w );
				case EType.Rect: 	    return new Rect( _vector4.x, _vector4.y, _vector4.z, _vector4.w );
				case EType.DateTime: 	return new Rect();
				case EType.String:
										string[] strVec = ToString().Split(',');
										_vector4 =  new Vector4( float.Parse( strVec[0] ),
																float.Parse( strVec[1] ),
																float.Parse( strVec[2] ),
																float.Parse( strVec[3] ) );
										
										// The requested type becomes Rect while the cached kind
										// becomes Vector4.
										if(requestedType == typeof(Rect) || requestedType == typeof(object))
										{
											requestedType = typeof(Rect);
											type = EType.Vector4;
										}
								        return new Rect( _vector4.x, _vector4.y, _vector4.z, _vector4.w );
				}
				return new Rect();
			}
			set
			{
                // Stored as (x, y, width, height) under the Vector4 kind, so the Vector4 getter
                // returns the same four numbers.
                var val = new Vector4(value.x, value.y, value.width, value.height);
				isDirty = isDirty || _vector4 != val;
				_vector4 = val;
				type = EType.Vector4;
				dirtyString = true;
			}
		}
		
		public Vector2 Vector2
		{
			get
			{
				switch(type)
				{
				case EType.Bool: 		return Vector2.zero;
				case EType.Int: 		Vector2 v;
										v.x = _int;
										v.y = _int;
										return v;
				case EType.Float: 		Vector2 v2;
										v2.x = _float;
										v2.y = _float;
										return v2;
				case EType.TreeItem: 	return Vector2.zero;
				case EType.Color: 		Vector2 c;
										c.x = _vector4.x;
										c.y = _vector4.y;
										return c;
				case EType.Vector2: 	Vector2 c2;
										c2.x = _vector4.x;
										c2.y = _vector4.y;
										return c2;
				case EType.Vector3: 	Vector2 c3;
										c3.x = _vector4.x;
										c3.y = _vector4.y;
										return c3;
				case EType.DateTime: 	return Vector2.zero;
				case EType.String:
										// Needs at least two comma-separated floats; z and w are
										// zeroed.
										string[] strVec = ToString().Split(',');
										_vector4 =  new Vector4( float.Parse( strVec[0] ),
																float.Parse( strVec[1] ),
																0.0f,
																0.0f );
										Vector2 vclr;
										vclr.x = _vector4.x;
										vclr.y = _vector4.y;
										
										if(requestedType == typeof(Vector2) || requestedType == typeof(object))
										{
											requestedType = typeof(Vector2);
											type = EType.Vector2;
										}
								        return vclr;
				}
				return Vector2.zero;
			}
			set
			{
				// The change check compares only x and y, and z and w are reset to 0.
				isDirty = isDirty || _vector4.x != value.x || _vector4.y != value.y;
				_vector4 = new Vector4( value.x, value.y, 0.0f, 0.0f );
				type = EType.Vector2;
				dirtyString = true;
			}
		}
		
		#endregion
		
		#region Retrieval

		/// <summary>
		/// Looks for a public static method named RetrieveInstance on T, and the first such method
		/// decides the outcome. If it takes one string, it is invoked with the stored text and
		/// retrieved is set; otherwise the search stops. Without a usable factory, T is built with
		/// its parameterless constructor, and Activator throws MissingMethodException when there is
		/// none.
		/// </summary>
		private T RetrieveInstance<T>(ref bool retrieved) where T : class
        {
			foreach( MethodInfo mi in typeof(T).GetMethods() )
			{
				if(mi.IsStatic && mi.Name == "RetrieveInstance")
				{
					ParameterInfo[] pi = mi.GetParameters();
					if(pi.Length == 1 && pi[0].ParameterType.ToString() == "System.String")
					{
						retrieved = true;
						return (T)(mi.Invoke(null, new object[]{ _string }));
					}
					else
						break;
				}
			}
			
			retrieved = false;
			return (T)(Activator.CreateInstance(typeof(T)));
        }
		
		/// <summary>
		/// Returns a stored object of type T if one exists. Otherwise it creates one only when T is
		/// exactly the type named by the text's suffix, and returns null for any other T.
		/// </summary>
		public T GetValue<T>() where T : class
		{
			T t = null;
			
			//data stored in string. need to convert when type requested.

			if(otherTypes != null && otherTypes.GetIndexForKey<T>() >= 0)
				t = otherTypes.Find<T>();
			
			if(t != null)
				return t;
			else
            {
				if(typeof(T) == requestedType)
				{
					T val = null;
					try
					{
						bool retrieved = false;
						val = RetrieveInstance<T>( ref retrieved );
						// A default-constructed instance is stored, which also retags the value as
						// Custom, so later calls return the same object. A factory result is not
						// stored, so the factory runs again on the next call.
						if(!retrieved)
							SetValue( val );
					}
					catch(MissingMethodException mme)
					{
						Debug.LogError(mme.Message + " : there is no default ctor or RetrieveInstance(string) static method on type, which means that we cannot automatically create this type for you. You must assign a value before retreiving it");
						val = null;
					}
					if(val == null)
						Debug.LogWarning("GetValue<T> returning null reference");
					return val;
				}
            }
			return null;
		}
		
		#endregion
		
		#region Setting
		
		/// <summary>
		/// Adds or replaces the entry for T and retags the kind as Custom. After that the primitive
		/// getters return their defaults, while a String read returns the cached text unchanged.
		/// </summary>
		public void SetValue<T>(T val) where T : class
        {
			if(otherTypes == null)
				otherTypes = new DTKeyedByTypeCollection<object>();
			
			int index = otherTypes.GetIndexForKey<T>();
			if(index < 0)
				otherTypes.Add(val);
			else
				otherTypes[index] = val;
			type = EType.Custom;
        }
		
		#endregion
		
		#region Specialisations
				
        /// <summary>
        /// Returns the stored object. When isResource is set and none is stored, it loads the asset
        /// from Resources at the path in _string and stores it, so the load happens only once; the
        /// properties below follow the same pattern.
        /// </summary>
        public GameObject GameObject
        {
            set { SetValue<GameObject>(value); }
			get
			{
				GameObject t = GetValue<GameObject>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(GameObject)) as GameObject;
						if(t != null)
							SetValue<GameObject>(t);
					}
				}
				return t;
			}
        }
		
		public Mesh Mesh
        {
            set { SetValue<Mesh>(value); }
			get
			{
				Mesh t = GetValue<Mesh>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(Mesh)) as Mesh;
						if(t != null)
							SetValue<Mesh>(t);
					}
				}
				return t;
			}
        }
		
		public Transform Transform
        {
            set { SetValue<Transform>(value); }
			get
			{
				Transform t = GetValue<Transform>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(Transform)) as Transform;
						if(t != null)
							SetValue<Transform>(t);
					}
				}
				return t;
			}
        }
		
		public Texture2D Texture2D
        {
            set { SetValue<Texture2D>(value); }
			get
			{
				Texture2D t = GetValue<Texture2D>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(Texture2D)) as Texture2D;
						if(t != null)
							SetValue<Texture2D>(t);
					}
				}
				return t;
			}
        }
		
		public Material Material
        {
            set { SetValue<Material>(value); }
			get
			{
				Material t = GetValue<Material>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(Material)) as Material;
						if(t != null)
							SetValue<Material>(t);
					}
				}
				return t;
			}
        }
		
		public AnimationClip AnimationClip
        {
            set { SetValue<AnimationClip>(value); }
			get
			{
				AnimationClip t = GetValue<AnimationClip>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(AnimationClip)) as AnimationClip;
						if(t != null)
							SetValue<AnimationClip>(t);
					}
				}
				return t;
			}
        }
		
		public Font Font
        {
            set { SetValue<Font>(value); }
			get
			{
				Font t = GetValue<Font>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(Font)) as Font;
						if(t != null)
							SetValue<Font>(t);
					}
				}
				return t;
			}
        }
		
		public GUISkin GUISkin
        {
            set { SetValue<GUISkin>(value); }
			get
			{
				GUISkin t = GetValue<GUISkin>();
				if(isResource)
				{
					if(t == null)
					{
						t = Resources.Load(_string, typeof(GUISkin)) as GUISkin;
						if(t != null)
							SetValue<GUISkin>(t);
					}
				}
				return t;
			}
        }
		
		/// <summary>
		/// No resource fallback: only a stored object, or one that GetValue creates on demand.
		/// </summary>
		public GameItem GameItem
        {
            set { SetValue<GameItem>(value); }
			get
			{
				return GetValue<GameItem>();
			}
        }
		
		/// <summary>
		/// Exposes the list itself, so callers can change it in place or replace it.
		/// </summary>
		public List<System.Reflection.MethodInfo> Methods
		{
			get { return _methodInfo; }
			set { _methodInfo = value; }
		}
		
		public EType GetValueType()
		{
			return type;
		}
		
		#endregion
	}
}
