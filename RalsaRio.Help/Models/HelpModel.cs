using HttpServer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using RalsaRio.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace RalsaRio.Help.Models
{
	public class HelpModel
	{
		private static int anchor;

		static HelpModel()
		{
			HelpModel.anchor = 3;
		}

		public HelpModel()
		{
		}

		public static string process4(IParameterCollection paras)
		{
			JObject jObject = new JObject();
			foreach (IParameter para in paras)
			{
				if (para.Name != "questioncontent")
				{
					jObject.Add(para.Name, para.Value);
				}
				else
				{
					jObject.Add(para.Name, paras["questioncontent"].Replace(GlobalStates.WebServerUrl, ""));
				}
			}
			jObject.Add("nickname", GlobalStates.NickName);
			string str = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "InsertNewQuestion", new string[] { JsonConvert.SerializeObject(jObject) });
			jObject = JObject.Parse(str);
			if (jObject["code"].Value<int>() == 1)
			{
				string[] strArrays = paras["atts"].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < strArrays.Length; i++)
				{
					string str1 = strArrays[i];
					JObject jObject1 = JObject.Parse(str1);
					GlobalServices.UploadService.AddUploadTask(jObject1["filepath"].Value<string>(), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques&type=1"));
				}
				string[] strArrays1 = paras["contextImgs"].Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
				for (int j = 0; j < strArrays1.Length; j++)
				{
					string str2 = strArrays1[j];
					string fileName = Path.GetFileName(str2);
					GlobalServices.UploadService.AddUploadTask(string.Concat(GlobalConstants.QuestionFilePath, "\\", fileName), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques"));
				}
			}
			if (jObject["code"].Value<int>() == -1)
			{
				return HelpModel.ReturnJsonResult(-1, "意外错误，请稍后重试！");
			}
			if (jObject["code"].Value<int>() != 4)
			{
				return str;
			}
			return HelpModel.ReturnJsonResult(4, "提问次数不足，不能提问！");
		}

		public static string AddAttach(HttpFile httpFile)
		{
			string str;
			if (File.Exists(httpFile.TempFileName))
			{
				if (GlobalServices.TemplateService.GetIsPermitAtt(Path.GetExtension(httpFile.OriginalFileName)))
				{
					if (httpFile.OriginalFileName.Length <= 30)
					{
						FileInfo fileInfo = new FileInfo(httpFile.TempFileName);
						if (fileInfo.Length <= 3145728L)
						{
							string str1 = GlobalServices.CommonService.GetMD5Hash(httpFile.TempFileName);
							str = string.Concat(GlobalConstants.QuestionFilePath, "\\", str1, Path.GetExtension(httpFile.OriginalFileName));
							if (!Directory.Exists(GlobalConstants.QuestionFilePath))
							{
								Directory.CreateDirectory(GlobalConstants.QuestionFilePath);
							}
							File.Copy(httpFile.TempFileName, str, true);
							JObject jObject = new JObject();
							jObject.Add("md5", str1);
							jObject.Add("size", fileInfo.Length);
							jObject.Add("filename", httpFile.OriginalFileName);
							jObject.Add("filepath", str);
							return HelpModel.ReturnJsonResult(1, jObject);
						}
						else
						{
							return HelpModel.ReturnJsonResult(0, "附件大于 3MB，不能上传！");
						}
					}
					else
					{
						return HelpModel.ReturnJsonResult(0, "文件名长度不能大于30个字符，请修改文件名后再上传！");
					}
				}
				else
				{
					return HelpModel.ReturnJsonResult(0, "文件格式不合法，不能上传！");
				}
			}
			else
			{
				return HelpModel.ReturnJsonResult(-1, "文件不存在！");
			}
		}

		public static bool ReplayQuestion(IParameterCollection paras)
		{
			bool flag = false;
			try
			{
				JObject jObject = new JObject();
				foreach (IParameter para in paras)
				{
					if (para.Name != "questioncontent")
					{
						jObject.Add(para.Name, para.Value);
					}
					else
                    {
                        jObject.Add(para.Name, paras["questioncontent"].Replace(GlobalStates.WebServerUrl, ""));
                    }
				}
				jObject.Add("nickname", GlobalStates.NickName);
				string str = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "ReplyQuestion", new string[] { JsonConvert.SerializeObject(jObject) });
				jObject = JObject.Parse(str);
				if (jObject["code"].Value<int>() == 1)
				{
					flag = true;
					string[] strArrays = paras["atts"].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < strArrays.Length; i++)
					{
						string str1 = strArrays[i];
						JObject jObject1 = JObject.Parse(str1);
						GlobalServices.UploadService.AddUploadTask(jObject1["filepath"].Value<string>(), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques&type=1"));
					}
					string[] strArrays1 = paras["contextImgs"].Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
					for (int j = 0; j < strArrays1.Length; j++)
					{
						string str2 = strArrays1[j];
						string fileName = Path.GetFileName(str2);
						GlobalServices.UploadService.AddUploadTask(string.Concat(GlobalConstants.QuestionFilePath, "\\", fileName), string.Concat(GlobalConstants.UploadURL, "?Overwrite=false&path=ques"));
					}
				}
				else
				{
					flag = false;
				}
			}
			catch (Exception exception)
			{
				GlobalServices.CommonService.WriteLog(exception);
			}
			return flag;
		}

		public static string SelectedQuestion(string json)
		{
			string str = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "SelectedQuestion", new string[] { json });
			return str;
		}

		public static string MakeAnswers(JObject joResult, IEnumerable<JToken> answers, int questionMemberID, int questionID, int isResolved, bool isTopAnswer)
        {
            string str = "";
			int num = 0;
			foreach (JToken jToken in answers)
			{
				num = 1;
				string template = "";
				if (!isTopAnswer)
				{
					template = GlobalServices.TemplateService.GetTemplate("question_page_daan");
				}
				else
				{
					template = GlobalServices.TemplateService.GetTemplate("question_page_topdaan");
				}
				template = template.Replace("{nickname}", WebUtility.HtmlEncode(jToken["Nickname"].Value<string>())).Replace("{questiontext}", GlobalServices.CommonService.HtmlDecode(jToken["QuestionText"].Value<string>())).Replace("{posttime}", jToken["PostTime"].Value<DateTime>().GetDateTimeFormats('g')[0].ToString());
				string str1 = "";
				if (joResult.SelectToken("atts[0]") != null)
				{
					foreach (JToken jToken1 in joResult["atts"].Where<JToken>((JToken a) => (int)a["QBodyID"] == (int)jToken["QBodyID"]))
					{
						string str2 = WebUtility.HtmlEncode(jToken1["CRCCode"].Value<string>().Trim());
						string str3 = WebUtility.HtmlEncode(Path.GetExtension(jToken1["Filename"].Value<string>()).Substring(1));
						string attName = WebUtility.HtmlEncode(jToken1["Filename"].Value<string>());
						str1 = string.Concat(str1, "<a href=\"", GlobalConstants.DownloadURL, "?type=ques&path=", str2, ".", str3, "&filename=", WebUtility.UrlEncode(jToken1["Filename"].Value<string>()), "\" target=\"_blank\" class=\"", str3.ToLower(), "\">", attName, "</a>", string.Concat(new string[] { "<a href=\"", GlobalConstants.DownloadURL, "?saveas=&type=ques&path=", str2, ".", str3, "&filename=", WebUtility.UrlEncode(jToken1["Filename"].Value<string>()), "\" target=\"_blank\" class=\"othersave\" title=\"另存为\"></a>" }));
					}
				}
				if (!string.IsNullOrEmpty(str1))
				{
					str1 = string.Concat("<div class=\"dialogue_ft\"><div class=\"annex\"><span>附件：</span>", str1, "</div></div>");
				}
				template = template.Replace("{atts}", str1);
				int num1 = jToken["MemberID"].Value<int>();
				int num2 = 0;
				bool flag = false;
				string str4 = string.Empty;
				string str5 = "";
				foreach (JToken jToken2 in joResult["bodys"].Where<JToken>((JToken a) => (int)a["ParentID"] == (int)jToken["QBodyID"]))
				{
					if ((int)jToken2["QBodyType"] == 2)
					{
						flag = true;
						str4 = GlobalServices.CommonService.HtmlDecode(jToken2["QuestionText"].Value<string>());
					}
					else
					{
						string str6 = GlobalServices.TemplateService.GetTemplate("question_page_jiaoliu");
						str6 = str6.Replace("{nickname}", WebUtility.HtmlEncode(jToken2["Nickname"].Value<string>())).Replace("{posttime}", jToken2["PostTime"].Value<DateTime>().GetDateTimeFormats('g')[0].ToString()).Replace("{questiontext}", GlobalServices.CommonService.HtmlDecode(jToken2["QuestionText"].Value<string>()));
						if (num % 2 == 0)
						{
							str6 = string.Concat("<dd>", str6, "</dd>");
						}
						else
						{
							str6 = string.Concat("<dd class=\"odd\">", str6, "</dd>");
						}
						num++;
						string str7 = "";
						if (joResult.SelectToken("atts[0]") != null)
						{
							foreach (JToken jToken3 in joResult["atts"].Where<JToken>((JToken a) => (int)a["QBodyID"] == (int)jToken2["QBodyID"]))
							{
								string str8 = WebUtility.HtmlEncode(jToken3["CRCCode"].Value<string>().Trim());
								string str9 = WebUtility.HtmlEncode(Path.GetExtension(jToken3["Filename"].Value<string>()).Substring(1));
								string attName1 = WebUtility.HtmlEncode(jToken3["Filename"].Value<string>());
								str7 = string.Concat(str7, "<a href=\"", GlobalConstants.DownloadURL, "?type=ques&path=", str8, ".", str9, "&filename=", WebUtility.UrlEncode(jToken3["Filename"].Value<string>()), "\" target=\"_blank\" class=\"", str9.ToLower(), "\">", attName1, "</a>", string.Concat(new string[] { "<a href=\"", GlobalConstants.DownloadURL, "?saveas=&type=ques&path=", str8, ".", str9, "&filename=", WebUtility.UrlEncode(jToken3["Filename"].Value<string>()), "\" target=\"_blank\" class=\"othersave\" title=\"另存为\"></a>" }));
							}
						}
						if (!string.IsNullOrEmpty(str7))
						{
							str7 = string.Concat("<div class=\"dialogue_ft\"><div class=\"annex\"><span>附件：</span>", str7, "</div></div>");
						}
						str6 = str6.Replace("{atts}", str7);
						str5 = string.Concat(str5, str6);
						num2 = jToken2["MemberID"].Value<int>();
					}
				}
				if (!string.IsNullOrEmpty(str5))
				{
					template = template.Replace("{jiaoliu}", str5);
				}
				else
				{
					template = template.Replace("{jiaoliu}", "");
				}
				if (flag)
				{
					template = template.Replace("{makeprovide}", string.Concat("<div class=\"markanswer clearfloat\"><span></span><p>", str4, "</p></div>"));
				}
				else
				{
					template = template.Replace("{makeprovide}", "");
				}
				string str10 = "";
				string str11 = "";
				if (isResolved == 3)
				{
					if (joResult.SelectToken("quesext[0].QuestionID").Value<string>() != null && joResult.SelectToken("quesext[0].AMemberID").Value<int>() == jToken["MemberID"].Value<int>())
					{
						if (GlobalStates.MemberID != questionMemberID)
						{
							string template1 = GlobalServices.TemplateService.GetTemplate("question_page_markresult");
							template1 = template1.Replace("{solved}", "").Replace("{satisfaction}", "width:0px").Replace("{answerspeed}", "width:0px").Replace("{behavelevel}", "width:0px").Replace("{somesays}", "");
							str11 = string.Concat(str11, template1);
						}
						else
						{
							string str12 = GlobalServices.TemplateService.GetTemplate("question_page_makesolved");
							str12 = str12.Replace("{questionid}", questionID.ToString()).Replace("{qbodyid}", jToken["QBodyID"].Value<string>()).Replace("{qmemberid}", questionMemberID.ToString()).Replace("{amemberid}", jToken["MemberID"].Value<string>());
							str11 = string.Concat(str11, str12);
						}
					}
				}
				if ((GlobalStates.MemberID == questionMemberID || GlobalStates.MemberID == (int)jToken["MemberID"]) && isResolved < 4)
				{
					int questionType = 2;
					if (GlobalStates.MemberID == (int)jToken["MemberID"])
					{
						questionType = 3;
					}
					object[] oBID = new object[] { str10, "<a href=\"javascript:void(0)\" id=\"bb", HelpModel.anchor, "\" class=\"AnswerAddedBt m_blurbt \" data-form=\"a", (int)jToken["QBodyID"], "\" data-json=\"{'type':", questionType, ",'questionid':", questionID, ",'parentid':", (int)jToken["QBodyID"], ",'qmemberid':", questionMemberID, ",'amemberid':", (int)jToken["MemberID"], "}\">交 流</a>" };
					str10 = string.Concat(oBID);
					oBID = new object[] { str10, "<a href=\"javascript:void(0)\" class=\"ImBt m_blurbt\" data-url=\"ralsario://chat?type=", questionType, "&questionid=", questionID, "&answerid=", (int)jToken["QBodyID"], "&qmemberid=", questionMemberID, "&amemberid=", (int)jToken["MemberID"], "\" >即时对话</a>" };
					str10 = string.Concat(oBID);
					oBID = new object[] { str11, "<div class=\"aboutquestion\" id=\"a", (int)jToken["QBodyID"], "\"></div>" };
					str11 = string.Concat(oBID);
					anchor++;
				}
				object[] oBID1 = null;
				if (GlobalStates.MemberID == (int)jToken["MemberID"] && isResolved < 3)
				{
					oBID1 = new object[] { str10, "<a href=\"javascript:void(0)\" class=\"MarkAnswer m_blurbt\" data-json=\"{'questionid':", questionID, ",'parentid':", (int)jToken["QBodyID"], ",'qmemberid':", questionMemberID, ",'amemberid':", (int)jToken["MemberID"], "}\">标记答案</a>" };
					str10 = string.Concat(oBID1);
				}
				if (isResolved == 4)
				{
					if (joResult.SelectToken("quesext[0].QuestionID").Value<string>() != null && joResult.SelectToken("quesext[0].AMemberID").Value<int>() == jToken["MemberID"].Value<int>())
					{
						string str13 = "";
						switch (joResult.SelectToken("quesext[0].Solved").Value<int>())
						{
							case 0:
							{
								str13 = "未解决";
								break;
							}
							case 1:
							{
								str13 = "部分解决";
								break;
							}
							case 2:
							{
								str13 = "完全解决";
								break;
							}
						}
						string template2 = GlobalServices.TemplateService.GetTemplate("question_page_markresult");
						template2 = template2.Replace("{solved}", str13).Replace("{satisfaction}", string.Concat("width:", (joResult.SelectToken("quesext[0].Satisfaction").Value<int>() * 13), "px")).Replace("{answerspeed}", string.Concat("width:", (joResult.SelectToken("quesext[0].AnswerSpeed").Value<int>() * 13), "px")).Replace("{behavelevel}", string.Concat("width:", (joResult.SelectToken("quesext[0].BehaveLevel").Value<int>() * 13), "px")).Replace("{somesays}", WebUtility.HtmlEncode(joResult.SelectToken("quesext[0].SomeSays").Value<string>()));
						str11 = string.Concat(str11, template2);
					}
				}
				if (!string.IsNullOrEmpty(str10))
				{
					str10 = string.Concat("<div class=\"clearfloat button AnswersQQ\">", str10, "</div>");
				}
				template = template.Replace("{questionbutton}", str10).Replace("{questionform}", str11);
				str = string.Concat(str, template);
            }
            return str;
        }

        public static string ReturnJsonResult(int code, object obj)
		{
			string str = JsonConvert.SerializeObject(obj, new JsonConverter[] { new IsoDateTimeConverter() });
			string str1 = string.Concat(new object[] { "{\"code\":", code, ",\"msg\":", str, "}" });
			return str1;
		}

		public static string ReturnJsonResult(int code, object msg, object result)
		{
			string str = JsonConvert.SerializeObject(msg, new JsonConverter[] { new IsoDateTimeConverter() });
			string str1 = JsonConvert.SerializeObject(result, new JsonConverter[] { new IsoDateTimeConverter() });
			string str2 = string.Concat(new object[] { "{\"code\":", code, ",\"msg\":", str, ",\"result\":", str1, "}" });
			return str2;
		}

		public static string GetQuestionBodyForChat(string json)
		{
			string str;
			try
			{
				string str1 = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetQuestionBodyForChat", new string[] { json });
				JObject jObject = JObject.Parse(str1);
				if (jObject.SelectToken("atts[0]") != null)
				{
					foreach (JObject jObject1 in (IEnumerable<JToken>)jObject["qbodys"])
					{
						JToken jTokens = JToken.FromObject(jObject["atts"].Where<JToken>((JToken c) => (int)c["QBodyID"] == (int)jObject1["QBodyID"]));
						jObject1.Add("atts", jTokens);
					}
					foreach (JObject jObject2 in (IEnumerable<JToken>)jObject["abodys"])
					{
						JToken jTokens1 = JToken.FromObject(jObject["atts"].Where<JToken>((JToken c) => (int)c["QBodyID"] == (int)jObject2["QBodyID"]));
						jObject2.Add("atts", jTokens1);
					}
				}
				jObject.Remove("atts");
				str = JsonConvert.SerializeObject(jObject, new JsonConverter[] { new IsoDateTimeConverter() });
			}
			catch (Exception exception)
			{
				GlobalServices.CommonService.WriteLog(exception);
				str = null;
			}
			return str;
		}

		public static string GetNewAnswerBodyForChat(string json)
		{
			string str;
			try
			{
				string str1 = GlobalServices.RequestService.RequestData(WebService.Content, 1, "Help", "GetNewAnswerBodyForChat", new string[] { json });
				JObject jObject = JObject.Parse(str1);
				if (jObject.SelectToken("atts[0]") != null)
				{
					foreach (JObject jObject1 in (IEnumerable<JToken>)jObject["abodys"])
					{
						JToken jTokens = JToken.FromObject(jObject["atts"].Where<JToken>((JToken c) => (int)c["QBodyID"] == (int)jObject1["QBodyID"]));
						jObject1.Add("atts", jTokens);
					}
				}
				jObject.Remove("atts");
				str = JsonConvert.SerializeObject(jObject, new JsonConverter[] { new IsoDateTimeConverter() });
			}
			catch (Exception exception)
			{
				GlobalServices.CommonService.WriteLog(exception);
				str = null;
			}
			return str;
		}
	}
}
