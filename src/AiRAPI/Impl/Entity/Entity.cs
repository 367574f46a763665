using AiRAPI.Data.Entity;

namespace AiRAPI.Impl.Entity
{
    /// <summary>
    /// 车手、车队等实体的基类
    /// </summary>
    internal abstract class Entity : IEntity
    {
    }
}
