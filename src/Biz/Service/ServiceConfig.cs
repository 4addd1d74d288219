using System.Collections.Generic;

namespace VALRELIO.Runtime.Biz.Service
{
    public class ServiceConfig
    {
        private string dataSource;
        /// <summary>
        /// Data source name chosen by pattern at first lookup, or "default".
        /// </summary>
        public string DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }
        /// <summary>
        /// These lists are never filled by ServiceConfigFactory; callers may add to them.
        /// </summary>
        public List<string> Interceptors
        {
            get { return interceptors; }
        }
        public List<string> Plugins
        {
            get { return plugins; }
        }
        private List<string> interceptors = new List<string>();
        private List<string> plugins = new List<string>();
    }
}
