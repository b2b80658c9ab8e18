<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Page.aspx.cs"
    Inherits="ExperianIntegration.Page" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">

<head runat="server">
    <title></title>
</head>

<body>
    <form id="form1" runat="server">
        <div>
            <label>Email</label>
            <asp:TextBox ID="tbEmail" runat="server"></asp:TextBox>
            <asp:Button ID="btnValidateEmail" runat="server" Text="Validate" OnClick="btnValidateEmail_Click" />
        </div>
        <div>
            <label>Phone</label>
            <asp:TextBox ID="tbPhone" runat="server"></asp:TextBox>
            <asp:Button ID="btnValidatePhone" runat="server" Text="Validate" OnClick="btnValidatePhone_Click" />
        </div>
        <div>
            <label>Address</label>
            <asp:TextBox ID="tbAddress" runat="server"></asp:TextBox>
        </div>
        <asp:TextBox ID="tbOutput" runat="server" Height="199px" TextMode="MultiLine" Width="415px"></asp:TextBox>
        <asp:TextBox ID="tbResponseTime" runat="server"></asp:TextBox>
    </form>
</body>
</html>
