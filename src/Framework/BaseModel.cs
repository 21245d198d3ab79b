using GalaSoft.MvvmLight;

namespace DalviTra
{
    /// <summary>
    /// 可绑定的数据对象
    /// </summary>
    public class BaseModel : ObservableObject
    {
    }
}
