<%@ WebService Language="C#" Class="dbengine.dbengine" %>
