/*
 * A user-friendly ABP exception whose message appends fixed text to the given name.
 */
using Volo.Abp;

namespace QuaviNia.XTime.Company.Exceptions
{
    public class DataNotExistsErrorException : AbpException, IUserFriendlyException
    {
        public DataNotExistsErrorException(string name)
            : base($"{name}不存在。")
        {
        }
    }
}
