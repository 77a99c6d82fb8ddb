using System;

namespace Torbetix
{
    /// <summary>
    /// プロデルのイベントが発生した時に渡される情報の基本クラスです。
    /// </summary>
    public class ProduireEventArgs : EventArgs
    {
    }
}
