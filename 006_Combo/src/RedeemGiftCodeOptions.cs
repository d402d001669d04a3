using System;

namespace Combo
{
    /// <summary>
    /// Gift code redemption; Width or Height of 0 selects the default dialog.
    /// </summary>
    public class RedeemGiftCodeOptions : Serializable
    {
        /// <summary>
        /// 服务器ID
        /// </summary>
        public int ServerId { get; set; }

        /// <summary>
        /// 角色ID
        /// </summary>
        public string RoleId { get; set; }

        /// <summary>
        /// 礼包码
        /// </summary>
        public string GiftCode { get; set; }

        /// <summary>
        /// 角色昵称
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        /// 界面宽度，如果为 0 则使用默认弹框
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 界面高度，如果为 0 则使用默认弹框
        /// </summary>
        public int Height { get; set; }
    }
}
