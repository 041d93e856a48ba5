/*
 * A user-friendly ABP exception whose message appends fixed text to the given name.
 */
using Volo.Abp;

namespace QuaviNia.XTime.Company.Exceptions
{
    public class ParameterValueErrorException : AbpException, IUserFriendlyException
    {
        public ParameterValueErrorException(string name)
            : base($"{name}参数值错误。")
        {
        }
    }
}
