/*
 * Keeps a process-wide registry of annotation item types found by reflection, plus one lazily
 * built default instance per type. Item constructors copy their initial settings from that
 * instance. The static constructor scans this assembly, and EnumAnnotationTypes marks the defaults
 * stale whenever it accepts a type. DefaultItems then instantiates the new types on demand, and
 * GetDefaultItemSafe is the lookup used while items are being constructed.
 */
using System;
using System.Collections.Generic;



namespace ZaldeRix.Annotation
{
	/// <summary>
	/// Matched by exact type in EnumAnnotationTypes; with Inherited=false each subclass must carry
	/// the attribute itself to be registered.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class,Inherited=false)]
	sealed class AnnotationItemAttribute : Attribute
	{
		public AnnotationItemAttribute()
		{
		}
	}

  public static class AnnotationEnvironment
  {
    internal const string RegisterName = "PIXANNOT" ;
    internal const int Required = 1 ;

		const int InitialSizes = 15;

		private static int m_FocusDistance = 2;
		private static bool m_UpdateDefaults = true;

		private static List<Type> m_Types = new List<Type>(InitialSizes);
		private static SyncDictionary<Type,AnnotationItem> m_DefaultItems = new SyncDictionary<Type,AnnotationItem>(InitialSizes);

		static AnnotationEnvironment()
		{
			//register internal types
			System.Reflection.Assembly me = System.Reflection.Assembly.GetExecutingAssembly();
			EnumAnnotationTypes(me);
		}

    public static int FocusDistance
    {
      get { return(m_FocusDistance); }
      set { m_FocusDistance = value; }
    }

		public static IDictionary<Type,AnnotationItem> DefaultItems
		{
			get
			{
				lock(m_DefaultItems)
				{
					// Rebuilds only when types were added since the last pass. Clearing the flag
					// before the loop means an item constructor that asks GetDefaultItemSafe for
					// its own type does not start a nested pass; it gets null, because its entry
					// is not added yet.
					if(m_UpdateDefaults && m_Types.Count > m_DefaultItems.Count)
					{
						m_UpdateDefaults = false;

						foreach(Type t in m_Types)
						{
							if(!m_DefaultItems.ContainsKey(t))
							{
								try
								{
									// A type without a public parameterless constructor, or whose
									// constructor throws, is skipped and gets no default item.
									AnnotationItem i = (AnnotationItem)(t.GetConstructor(new Type[0]).Invoke(new object[0]));
									m_DefaultItems.Add(t,i);
								}
								catch
								{
									//not much will happen
								}
							}
						}
					}
             
					return(m_DefaultItems);
				}
			}
		}
		
		public static IList<Type> AnnotationTypes
		{
			get { return(m_Types.AsReadOnly()); }
		}

		internal static void EnumAnnotationTypes(System.Reflection.Assembly assembly)
		{
			try
			{
				Type at = typeof(AnnotationItemAttribute);
				foreach(Type type in assembly.GetExportedTypes())
				{
					Attribute[] attrs = Attribute.GetCustomAttributes(type);
					foreach(Attribute attr in attrs)
					{
						if(attr.GetType() == at)
						{
							// accept only types derived from AnnotationItem
							for(Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
							{
								if(baseType.Equals(typeof(AnnotationItem)))
								{
									if(m_Types.IndexOf(type) < 0)
									{
										m_Types.Add(type);
									}
						
									m_UpdateDefaults = true;
									break;
								}
							}
						}
					}
				}
			}
			catch
			{
				//ignore
			}
		}

    public static void Register(string customerId)
    {
      PixRegister.Register(customerId);
    }

		/// <summary>
		/// Returns null for unregistered types and for a type whose default instance is still being
		/// constructed.
		/// </summary>
		internal static AnnotationItem GetDefaultItemSafe(Type type)
		{
			lock(m_DefaultItems.SyncRoot)
			{
				 if(DefaultItems.ContainsKey(type))
				{
					return(m_DefaultItems[type]);
				}
				else
					return(null);
			}
		}

	} //class
}
