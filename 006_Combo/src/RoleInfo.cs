/*
 * Role details passed to ReportCreateRole and ReportEnterGame. roleCreateTime is a long.
 */
namespace Combo
{
    public class RoleInfo : Serializable
    {
        public string roleId;
        public int roleLevel;
        public long roleCreateTime;
        public string roleName;
        public string serverId;
        public string serverName;
    }
}
