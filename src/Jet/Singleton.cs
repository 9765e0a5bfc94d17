/*
 * Generic lazy singleton. Instance creates T on first use through reflection with a non-public
 * constructor, and IsInstanced reports whether that has happened without creating it.
 */
using System;
using System.Reflection;

namespace Jet {
	public class Singleton<T>
		where T : class
	{
		private static T instance;
		
		private static object initLock = new object();
		public static T Instance()
	    {
	        if(instance == null)
	        {
	            CreateInstance();   
	        }
	         
	        return instance;
	    }
		
	    public static bool IsInstanced()
	    {
			return ( instance != null );
	    }
		
		private static void CreateInstance() 
	    {
	        // Checked again under the lock so that two threads racing past the first null test
	        // create only one instance.
	        lock(initLock) 
			{
	            if(instance == null) 
				{
	                Type type = typeof(T);
	                ConstructorInfo[] ctors = type.GetConstructors();
	                // GetConstructors returns only public constructors, so any public one makes
	                // creation throw InvalidOperationException.
	                if(ctors.Length > 0) 
					{
	                    throw new InvalidOperationException(String.Format("{0} has at least one accesible ctor making it impossible to enforce singleton behaviour", type.Name));
	                }
	                instance = (T)Activator.CreateInstance(type, true);
	            }
	        }
	    }
	}
}
