<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Page.aspx.cs"
    Inherits="ExperianIntegration.Page" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">

<head runat="server">
    <title></title>
</head>

<body>
    <form id="form1" runat="server">
        <asp:ScriptManager runat="server" EnablePageMethods="true" />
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
            <select id="suggestions" size="7"></select>
        </div>
        <asp:TextBox ID="tbOutput" runat="server" Height="199px" TextMode="MultiLine" Width="415px"></asp:TextBox>
        <asp:TextBox ID="tbResponseTime" runat="server"></asp:TextBox>
    </form>
    <script>
        var address = document.getElementById('tbAddress'), list = document.getElementById('suggestions');
        var output = document.getElementById('tbOutput'), responseTime = document.getElementById('tbResponseTime');
        function failed(error) { output.value = error.get_message(); }
        address.oninput = function () {
            PageMethods.GetAddressSugestions(address.value, function (result, text) {
                if (text !== address.value) return; // an answer to an older text
                list.options.length = 0;
                if (!result) return;
                result.Results.forEach(function (r) { list.add(new Option(r.Suggestion, r.Link)); });
                output.value = result.Response;
                responseTime.value = result.Elapsed;
            }, failed, address.value);
        };
        list.onchange = function () {
            PageMethods.GetAddressByLink(list.value, function (result) {
                output.value = result.Properties.map(function (p) { return p.Key + ': ' + p.Value; }).join('\n');
                responseTime.value = result.Elapsed;
            }, failed);
        };
    </script>
</body>
</html>
