<%@ Page Language="C#" MasterPageFile="~/UserInterface.master" AutoEventWireup="true" CodeFile="WebMethods.aspx.cs" Inherits="WebMethods" Title="Untitled Page" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" Runat="Server">
    <asp:GridView ID="GridView1" runat="server" OnDataBound="GridView1_DataBound"></asp:GridView>
</asp:Content>
