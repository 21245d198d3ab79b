/*
 * Shared container view model for the cloud education tab, created on first access. Constructing
 * one also makes it the shared instance and registers it as IMVM's parent menu.
 */
using System.Windows;
using System.Xml.Serialization;
using TIMSDK;

namespace DalviTra
{
    public class CloudEducationContainerVM : HomeMenuBaseVM
    {
        protected static CloudEducationContainerVM _instance;
        public static CloudEducationContainerVM Instance
        {
            get
            {
                return _instance ?? (_instance = new CloudEducationContainerVM());   
            }
        }

        public CloudEducationContainerVM()
        {
            _instance = this;
            IMVM.Instance.ParentMenu = this;
        }
    }
}
