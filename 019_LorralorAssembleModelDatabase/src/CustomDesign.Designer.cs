namespace Lorralor.Assemble.Model.Database
{
    using System;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Runtime.Serialization;

    [Serializable, EdmEntityType(NamespaceName="Lorralor.Assemble.Model.Database", Name="CustomDesign"), DataContract(IsReference=true)]
    public class CustomDesign : EntityObject
    {
        private string _Url;
        private string _Version;
        private string _Hash;
        private string _ApplicationName;
        private string _FavIcon;
        private string _LoginImage;
        private string _MainColor;
        private string _MainColor2;
        private string _HoverLinkColor;
        private string _Logo;
        private string _HeaderColor;
        private string _HeaderHoverColor;
        private string _ButtonHoverColor;
        private string _GridHoverColor;

        public CustomDesign()
        {
        }

        public static CustomDesign CreateCustomDesign(string url, string version, string hash, string applicationName, string favIcon, string loginImage, string mainColor, string mainColor2, string hoverLinkColor, string logo, string headerColor, string headerHoverColor, string buttonHoverColor, string gridHoverColor)
        {
            return new CustomDesign { Url = url, Version = version, Hash = hash, ApplicationName = applicationName, FavIcon = favIcon, LoginImage = loginImage, MainColor = mainColor, MainColor2 = mainColor2, HoverLinkColor = hoverLinkColor, Logo = logo, HeaderColor = headerColor, HeaderHoverColor = headerHoverColor, ButtonHoverColor = buttonHoverColor, GridHoverColor = gridHoverColor};
        }

        [EdmScalarProperty(EntityKeyProperty=true, IsNullable=false), DataMember]
        public string Url
        {
            get
            {
                return this._Url;
            }
            set
            {
                if (this._Url != value)
                {
                    this.ReportPropertyChanging("Url");
                    this._Url = StructuralObject.SetValidValue(value, false);
                    this.ReportPropertyChanged("Url");
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string Version
        {
            get
            {
                return this._Version;
            }
            set
            {
                this.ReportPropertyChanging("Version");
                this._Version = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Version");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string Hash
        {
            get
            {
                return this._Hash;
            }
            set
            {
                this.ReportPropertyChanging("Hash");
                this._Hash = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Hash");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string ApplicationName
        {
            get
            {
                return this._ApplicationName;
            }
            set
            {
                this.ReportPropertyChanging("ApplicationName");
                this._ApplicationName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ApplicationName");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string FavIcon
        {
            get
            {
                return this._FavIcon;
            }
            set
            {
                this.ReportPropertyChanging("FavIcon");
                this._FavIcon = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("FavIcon");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string LoginImage
        {
            get
            {
                return this._LoginImage;
            }
            set
            {
                this.ReportPropertyChanging("LoginImage");
                this._LoginImage = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("LoginImage");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string MainColor
        {
            get
            {
                return this._MainColor;
            }
            set
            {
                this.ReportPropertyChanging("MainColor");
                this._MainColor = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("MainColor");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string MainColor2
        {
            get
            {
                return this._MainColor2;
            }
            set
            {
                this.ReportPropertyChanging("MainColor2");
                this._MainColor2 = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("MainColor2");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string HoverLinkColor
        {
            get
            {
                return this._HoverLinkColor;
            }
            set
            {
                this.ReportPropertyChanging("HoverLinkColor");
                this._HoverLinkColor = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("HoverLinkColor");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string Logo
        {
            get
            {
                return this._Logo;
            }
            set
            {
                this.ReportPropertyChanging("Logo");
                this._Logo = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Logo");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string HeaderColor
        {
            get
            {
                return this._HeaderColor;
            }
            set
            {
                this.ReportPropertyChanging("HeaderColor");
                this._HeaderColor = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("HeaderColor");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string HeaderHoverColor
        {
            get
            {
                return this._HeaderHoverColor;
            }
            set
            {
                this.ReportPropertyChanging("HeaderHoverColor");
                this._HeaderHoverColor = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("HeaderHoverColor");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        public string ButtonHoverColor
        {
            get
            {
                return this._ButtonHoverColor;
            }
            set
            {
                this.ReportPropertyChanging("ButtonHoverColor");
                this._ButtonHoverColor = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("ButtonHoverColor");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false), DataMember]
        public string GridHoverColor
        {
            get
            {
                return this._GridHoverColor;
            }
            set
            {
                this.ReportPropertyChanging("GridHoverColor");
                this._GridHoverColor = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("GridHoverColor");
            }
        }
    }
}
