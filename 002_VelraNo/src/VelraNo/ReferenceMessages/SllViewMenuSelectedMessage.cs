/*
 * Carries a menu selection between views: the chosen item's name plus a reference to whoever sent
 * it.
 */
using System;

namespace VelraNo.ReferenceMessages
{
    /// <summary>
    /// 用于表示菜单选中事件的消息类
    /// </summary>
    public class SllViewMenuSelectedMessage
    {
        /// <summary>
        /// 发送者
        /// </summary>
        private WeakReference _Sender;

        /// <summary>
        /// Held as a WeakReference so the message does not keep the sender alive; readers should
        /// expect Target to be null once the sender has been collected.
        /// </summary>
        public WeakReference Sender
        {
            get
            {
                return _Sender;
            }
            set
            {
                _Sender = value;
            }
        }

        /// <summary>
        /// 菜单项名称
        /// </summary>
        private string _MenuItemName;

        public string MenuItemName
        {
            get
            {
                return _MenuItemName;
            }
            set
            {
                _MenuItemName = value;
            }
        }
    }
}
