// The scenes the host registers: every class here with a scene Name and a static Build().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Friends.Example {
    public static class Scenes {
        static readonly Dictionary<string, MethodInfo> s_Builders = typeof(Scenes).Assembly.GetTypes()
            .Where(t => t.GetField("Name") != null && t.GetMethod("Build") != null)
            .ToDictionary(t => (string)t.GetField("Name").GetValue(null), t => t.GetMethod("Build"));

        public static ICollection<string> Names { get { return s_Builders.Keys; } }

        public static void RegisterAll() {
            foreach (var pair in s_Builders) EngineHost.RegisterScene(pair.Key, () => pair.Value.Invoke(null, null));
        }
    }
}
