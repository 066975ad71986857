// Stands in for Unity's UnityEngine.Shader: a named placeholder.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        // A blank placeholder, as Resources hands out for art.
        public Shader() { }

        // Nothing is compiled here, so every name finds a shader: the same one each time.
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                found[name] = shader;
            }
            return shader;
        }
    }
}
