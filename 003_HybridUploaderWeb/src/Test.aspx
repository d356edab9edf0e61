<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Test.aspx.cs" Inherits="HybridUploader.Web.Test" %>

<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head id="Head1" runat="server">
    <title>HybridUploader</title>
    <style type="text/css">
        html, body, form, #silverlightControlHost { height: 100%; }
        body { margin: 0; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <div id="silverlightControlHost">
            <object data="data:application/x-silverlight-2," type="application/x-silverlight-2" width="100%" height="100%">
                <param name="source" value="<%= SilverlightPath %>" />
                <param name="minRuntimeVersion" value="5.0.61118.0" />
                <param name="autoUpgrade" value="true" />
                <param name="initParams" value="<%= UploadParamenters %>" />
                <a href="http://go.microsoft.com/fwlink/?LinkID=149156" style="text-decoration: none">
                    <img src="http://go.microsoft.com/fwlink/?LinkId=161376" alt="Get Microsoft Silverlight" style="border-style: none" />
                </a>
            </object>
        </div>
    </form>
</body>
</html>
