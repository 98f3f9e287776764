<%@ Page Language="C#" MasterPageFile="~/UserInterface.master" AutoEventWireup="true" CodeFile="WebMethodTest.aspx.cs" Inherits="WebMethodTest" Title="Untitled Page" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" Runat="Server">
    &nbsp;<br />
    <asp:Repeater ID="rep1" runat="server" OnItemDataBound="rep1_ItemDataBound" OnItemCommand="rep1_ItemCommand">
    <HeaderTemplate>
    <table>
    </HeaderTemplate>
    <ItemTemplate>
    <tr>
    <td>
        <asp:Literal ID="parameterName" runat="server"></asp:Literal>
    </td>
    <td>
        <asp:TextBox ID="parameterValue" runat="server"></asp:TextBox>
    </td>
    </tr>
    </ItemTemplate>
    <FooterTemplate>
    </table>
    <asp:Button ID="invoke" runat="server" Text="Invoke" />
    </FooterTemplate>
    </asp:Repeater>
    &nbsp;<br />
    &nbsp;<asp:TextBox ID="result" runat="server" Height="99px" ReadOnly="True" TextMode="MultiLine" Visible="False" Width="638px"></asp:TextBox>
</asp:Content>
