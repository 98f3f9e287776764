<%@ Page Language="C#" MasterPageFile="~/UserInterface.master" AutoEventWireup="true" CodeFile="WebMethodResults.aspx.cs" Inherits="WebMethodResults" Title="Untitled Page" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" Runat="Server">
</asp:Content>
