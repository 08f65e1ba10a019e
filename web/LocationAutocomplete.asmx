<%@ WebService Language="C#" Class="LocationAutocomplete" %>
