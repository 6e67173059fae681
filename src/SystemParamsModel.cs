/*
 * Plain data shapes: a status and message envelope whose data holds one string value.
 */
using System;

namespace veltelix
{
    public class SystemParamsModel
    {
        public String status { get; set;}
        public String message { get; set;}
        public SysParamObj data { get; set; }
    }

    public class SysParamObj
    {
        public string value;
    }
}
