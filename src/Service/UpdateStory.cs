/*
 * Records story chapter clears for a user. Requst parses the JSON body into req, which Process
 * then uses: it checks that the chapter is unlocked, creates or advances the progress row on a
 * clear, saves, and answers with a chapter number.
 */
using Newtonsoft.Json;
using Server.SQL;
using Server.System;

namespace Server.Service
{
	public class UpdateStory : AbstractService
	{
		private UpdateStoryReq req;

		private void SaveSQL()
		{
			Statics.storyProgressSQL.SaveChanges();
		}

		public override string Process()
		{
			var user = req.user;

			var storyData = Statics.storyProgressSQL.SelectUid(user.id);
			StoryProgress story = storyData.Find(n => n.story_data_id == req.story_id);
			int res_chapter = 1;

			// A chapter is open when it is 1 or at most one past the stored one: with 3 stored,
			// chapter 4 is allowed and chapter 5 throws.
			if (req.chapter_id != 1 && (story == null || story.chapter_data_id + 1 < req.chapter_id)) //해금되지 않는 챕터
			{
				throw new RuntimeException("over chapter id", Error.ErrorData);
			}

			if (req.is_clear)
			{
				// Replays at or below the stored chapter change nothing and answer with chapter 1.
				if (story == null || story.chapter_data_id < req.chapter_id)
				{
					if (req.chapter_id == 1)
                    {
						story = new StoryProgress();
						story.user_id = user.id;
						story.story_data_id = req.story_id;
						story.chapter_data_id = req.chapter_id;

						Statics.storyProgressSQL.Insert(story);
					}
					else
                    {
						// Advances by one, not to chapter_id; the unlock check makes these equal
						// here.
						story.chapter_data_id++;
						res_chapter = story.chapter_data_id;

						Statics.storyProgressSQL.Update(story);
					}
				}
			}
			
			SaveSQL();
			return makeResp(res_chapter);
		}

		public override Protocol ProtocolValue()
		{
			return Protocol.UpdateStory;
		}

		public override Req Requst(string json)
		{
			req = JsonConvert.DeserializeObject<UpdateStoryReq>(json);
			return req;
		}

		private string makeResp(int chapter)
		{
			UpdateStoryResp resp = new UpdateStoryResp();
			resp.status = (int)Error.Success;
			resp.chapter = chapter;
			return resp.ToJson();
		}
	}

	public class UpdateStoryReq : Req
	{
		public int story_id;
		public int chapter_id;
		public bool is_clear;

		public override bool IsReceivedAllField()
		{
			if (uuid == string.Empty || story_id == 0 || chapter_id == 0)
			{
				return false;
			}

			return true;
		}
	}

	public class UpdateStoryResp : Resp
	{
		public int chapter;
	}
}
