/*
 * Keeps one process-wide table of objects keyed by name, so one part of the program can register
 * an object and another can fetch it by that name. All three methods lock on the ObjectMap type,
 * and the static constructor creates the table before any of them runs.
 */
using System;
using System.Collections.Generic;



namespace IBM.Data.Tools.Debugger.Unified
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ObjectMap
    {

        private static Dictionary<String, Object> objects;
        public static void RegisterObject (String name, Object obj)
        {
            lock (typeof (ObjectMap))
            {
                // Registering a name that is already present replaces the earlier object.
                objects[name] = obj;
            }
        }

        public static void UnregisterObject(String name)
        {
            lock (typeof (ObjectMap))
            {
                objects.Remove(name);
            }
        }

        public static Object GetObject (String name)
        {
            Object result = null;
            lock (typeof (ObjectMap))
            {
                if (objects.ContainsKey (name))
                    result = objects[name];
                else
                    result = null;
            }
            return result;        
        }        

        static ObjectMap()
        {
            objects = new Dictionary<String, Object>();
        }    
    
        
    }

}
