/*
 * Binds the micro-service list from the "MicroServiceSettings" section that the
 * AutoLoadConfigurations attribute names on the class. Each service entry carries a name, an
 * endpoint URI, a version and a token secret. The attribute only stores the section name it is
 * given.
 */
using System;
using System.Collections.Generic;

namespace net.xBei.WebApi.Configurations
{
    /// <summary>
    /// 中控API的设置
    /// </summary>
    [AutoLoadConfigurations("MicroServiceSettings")]
    public class ApiCallerSettings : IAutoLoadConfigurations
    {
        public IEnumerable<MicroService> Services { get; set; } = null;

        public class MicroService
        {
            public string Name { get; set; } = null;
            public Uri Endpoint { get; set; } = null;
            /// <summary>
            /// Entries that configure no version fall back to "v1".
            /// </summary>
            public string Version { get; set; } = "v1";
            public string TokenSecret { get; set; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AutoLoadConfigurationsAttribute : Attribute
    {
        /// <summary>
        /// 段节名，为空使用类名
        /// </summary>
        public string SectionName { get; set; }

        /// <param name="sectionName">为空使用类名</param>
        public AutoLoadConfigurationsAttribute(string sectionName)
        {
            SectionName = sectionName;
        }
    }
}
