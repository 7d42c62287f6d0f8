/*
 * Sorts controller hardware into models and finds the prefix used for its update files.
 * GetController uppercases a hostname and tests prefixes in a fixed order, returning the first
 * match. It falls back to HostNameIsMM3 and then to Other. GetUpdatePrefix turns a model into its
 * update prefix, so the usual path is hostname to model to prefix.
 */
namespace LANRERO.Infrastructure
{
    /// <summary>
    /// Members take implicit values from zero in declaration order, so Other is 0, the default of
    /// an unset Controller; inserting a member shifts the value of every later one.
    /// </summary>
    public enum Controller
    {
        Other,
        CX5120,
        CX8190,
        CX9020,
        R02,
        futusController,
        Dione,
        MECIO,
        AXCF1152,
        AXCF2152,
        Raspberry,
        PFC1,
        PFC2,
        Windows,
        A20MICRO,
        A20LIME2,
        IWattController,
        Dion2,
        A20MICR2,
        AdinoIO,
        SRC,
        DundH,
        Roomi,
        AXVF1152,
        AXVF2152,
        MM3,
        // Models the runtime knows by its own name; GetController does not return them.
        KW_520_ePLC,
        KW_52_RTC,
        KW_52_RTC_ePLC,
        KW_874,
        KW_USD,
        Olimex,
        Olimex_A64,
        Olimex_quadSDRAM,
        PhoenixAXCF3152,
        PhoenixMPC100,
        Tinkerboard,
        VL4,
        VL5,
        WindowsCE,
        WindowsIoT,
        WindowsX64
    }

    public static class Common
    {
        public static Controller GetController(string hostname)
        {
            // Null or empty input short-circuits to Other before ToUpper, which would throw on
            // null.
            if (string.IsNullOrEmpty(hostname))
            {
                return Controller.Other;
            }

            // Every prefix below is written in capitals, so matching on the uppercased copy
            // ignores the hostname's case: "rpi-04" and "RPI-04" both give Raspberry.
            string tmp = hostname.ToUpper();

            // Order matters here: "BERT16" must be tested before the plain "BERT" branch, so
            // "BERT16A" gives Raspberry while "BERT01" gives MECIO.
            if (tmp.StartsWith("RPI") || tmp.StartsWith("BERT16"))
            {
                return Controller.Raspberry;
            }
            else if (tmp.StartsWith("IWC"))
            {
                return Controller.Raspberry;
            }
            else if (tmp.StartsWith("BERT") || tmp.StartsWith("CIO") || tmp.StartsWith("UVC") || tmp.StartsWith("MECIO"))
            {
                return Controller.MECIO;
            }
            else if (tmp.StartsWith("RHEA"))
            {
                return Controller.MECIO;
            }
            else if(tmp.StartsWith("DIONE"))
            {
                return Controller.Dione;
            }
            else if (tmp.StartsWith("DION2"))
            {
                return Controller.Dion2;
            }
            else if(tmp.StartsWith("PFC"))
            {
                return Controller.PFC2;
            }
            else if (tmp.StartsWith("SRC"))
            {
                return Controller.SRC;
            }
            else if(tmp.StartsWith("FC"))
            {
                return Controller.futusController;
            }
            else if(tmp.StartsWith("WIN") || (tmp.StartsWith("NER")))
            {
                return Controller.CX9020;
            }
            else if (tmp.StartsWith("R02"))
            {
                return Controller.R02;
            }
            else if (tmp.StartsWith("AIO"))
            {
                return Controller.AdinoIO;
            }
            else if (tmp.StartsWith("AXC"))
            {
                return Controller.AXCF2152;
            }
            else if (tmp.StartsWith("AXV"))
            {
                return Controller.AXVF2152;
            }
            else if (tmp.StartsWith("OA20"))
            {
                return Controller.A20MICRO;
            }
            else if (tmp.StartsWith("OA22"))
            {
                return Controller.A20MICR2;
            }
            else if (tmp.StartsWith("D+H"))
            {
                return Controller.DundH;
            }
            else if (tmp.StartsWith("ROOMI"))
            {
                return Controller.Roomi;
            }
            else if (HostNameIsMM3(hostname))
            {
                return Controller.MM3;
            }
            else
            {
                return Controller.Other;
            }
        }

        public static bool HostNameIsMM3(string hostname)
        {
            // The MM3 prefix test ignores case, but "mecSampleHost" must match exactly, so
            // "MECSAMPLEHOST" is not MM3. The empty check repeats here because the method is
            // public and may be called directly.
            return !string.IsNullOrEmpty(hostname) && (hostname.ToUpper().StartsWith("MM3") || hostname == "mecSampleHost");
        }

        public static string GetUpdatePrefix(Controller controller)
        {
            // Several models share one prefix, for example CX5120, CX8190, CX9020 and Windows all
            // give "windows". Any model without a case, such as Other, SRC, DundH, Roomi or the
            // later enum members, falls to the default.
            switch (controller)
            {

                case Controller.AdinoIO:
                    return "andino";
                case Controller.CX5120:
                    return "windows";
                case Controller.CX8190:
                    return "windows";
                case Controller.CX9020:
                    return "windows";
                case Controller.R02:
                    return "velvenex";
                case Controller.futusController:
                    return "futusserie";
                case Controller.Dione:
                    return "dione";
                case Controller.Dion2:
                    return "dion2";
                case Controller.MECIO:
                    return "mec";
                case Controller.IWattController:
                    return "iwc";
                case Controller.AXCF1152:
                    return "axc";
                case Controller.AXCF2152:
                    return "axc";
                case Controller.AXVF1152:
                    return "axv";
                case Controller.AXVF2152:
                    return "axv";
                case Controller.Raspberry:
                    return "raspberry";
                case Controller.PFC1:
                    return "pfc";
                case Controller.PFC2:
                    return "pfc";
                case Controller.Windows:
                    return "windows";
                case Controller.A20MICR2:
                    return "oa22";
                case Controller.A20MICRO:
                    return "oa20";
                case Controller.A20LIME2:
                    return "oa20";
                case Controller.MM3:
                    return "mm3";
                default:
                    return "";
            }
        }
    }
}
