using YamlDotNet.RepresentationModel;

namespace AiRAPI.Impl.Utils
{
    internal static partial class YamlUtil
    {
        /// <summary>
        /// 键不存在或节点类型不是 T 时返回 null
        /// </summary>
        internal static T GetChild<T>(this YamlMappingNode node, string key) where T : YamlNode
            => node.GetNode(key) as T;
    }
}
