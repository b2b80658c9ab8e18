namespace ExperianIntegration
{
    public partial class Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox tbEmail;
        protected global::System.Web.UI.WebControls.Button btnValidateEmail;
        protected global::System.Web.UI.WebControls.TextBox tbPhone;
        protected global::System.Web.UI.WebControls.Button btnValidatePhone;
        protected global::System.Web.UI.WebControls.TextBox tbAddress;
        protected global::System.Web.UI.WebControls.TextBox tbOutput;
        protected global::System.Web.UI.WebControls.TextBox tbResponseTime;
    }
}
