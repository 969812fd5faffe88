/*
 * Gives the designer a fresh system configuration view model on each Instance access, built
 * through the design-time constructor so no services are called.
 */
namespace ACS800ViewModelLibrary.ViewModels
{
    public class SystemConfigurationDesignModel : SystemConfigurationViewModel
    {
        public static SystemConfigurationDesignModel Instance
        {
            get
            {
                return new SystemConfigurationDesignModel();
            }
        }

        public SystemConfigurationDesignModel() : base(true)
        {
        }
    }
}
