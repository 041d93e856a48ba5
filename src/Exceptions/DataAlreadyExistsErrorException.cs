/*
 * A user-friendly ABP exception whose message is the given name followed by fixed text.
 */
using Volo.Abp;

namespace QuaviNia.XTime.Company.Exceptions
{
    public class DataAlreadyExistsErrorException : AbpException, IUserFriendlyException
    {
        public DataAlreadyExistsErrorException(string name)
            : base($"{name}已存在。")
        {
        }
    }
}
