using System.ComponentModel;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Специальный тип таргетирующий общие языковые среды (CLR), начиная с .NET 5, для поддержки свойств, которые можно только инициализировать.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class IsExternalInit
    {
    }
}
