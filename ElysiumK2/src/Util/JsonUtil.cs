/*
 * Walks a JSON tree in step with a same-shaped second tree, calling a handler at each leaf value;
 * Clean returns a copy with every leaf property whose key ends in Specified removed.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Elysium.K2.Util
{
	internal class JsonUtil
	{
        public static JObject Clean(JObject src)
        {
            // Deep copy: keys are removed from dst while the loop enumerates the unchanged src, so
            // the enumerated collection is never modified.
            JObject dst = new JObject(src);
            Scan(src, dst,
                (container, key) =>
                {
                    // Only leaf values reach here, so an object or array under such a key is kept.
                    if (key.EndsWith("Specified")) {
                        container.Remove(key);
                    }
                },
                null
            );
            return dst;
        }

        public static void Scan(object src, object dst, Action<JObject, string> objectHandler, Action<JArray, int> arrayHandler)
        {
            if (src is JObject) {
                var srcObject = src as JObject;
                var dstObject = dst as JObject;
                if (dst == null) throw new NullReferenceException();
                foreach (var keyValue in srcObject) {
                    string key = keyValue.Key;
                    JToken val = keyValue.Value;

                    if (val is JValue) {
                        if (objectHandler != null) objectHandler(dstObject, key);
                    } else {
                        // Nested containers are matched by the same key or index in dst, which
                        // holds in Clean since dst starts as a copy and only leaf keys are
                        // removed.
                        Scan(val, dstObject[key], objectHandler, arrayHandler);
                    }
                }
                return;
            } else if (src is JArray) {
                var srcArray = src as JArray;
                var dstArray = dst as JArray;
                for (int i = 0; i < srcArray.Count; i++) {
                    JToken val = srcArray[i];
                    if (val is JValue) {
                        if (arrayHandler != null) arrayHandler(srcArray, i);
                    } else {
                        Scan(val, dstArray[i], objectHandler, arrayHandler);
                    }
                }
                return;
            }
            throw new ArgumentException($"Invalid argument type {src.GetType()} value {src}");
        }
	}
}
