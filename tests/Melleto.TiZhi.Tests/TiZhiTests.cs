/*
 * Drives the questionnaire app end to end through PhoneSession: each test launches the app, types
 * commands such as "type", "tap", "back" and "resume", and checks the text screen that comes back
 * after each one. Start opens a session, optionally on an earlier storage folder so that a later
 * launch sees what an earlier one saved. Run fills in the name and gender, starts the test and
 * keeps answering while a question is shown. Question pulls the current question out of a screen,
 * and Answers builds the per-question chooser that Run calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melleto.Tests;
using Xunit;

namespace Melleto.TiZhi.Tests
{
    /// <summary>The self-test's jobs, typed into MainPage on the stand-in phone.</summary>
    public class TiZhiTests
    {
        /// <summary>
        /// The four answer button labels; the bracketed Never label doubles as the marker that a
        /// question is on screen, since Run and Question both look for it.
        /// </summary>
        private const string Never = "没有", Seldom = "很少", Sometimes = "有时", Always = "总是";

        /// <summary>
        /// A null storage lets PhoneSession make a fresh folder, while passing an earlier session's
        /// Storage reopens the same saved data; the env pairs go into the app process environment,
        /// as the zh_TW test uses.
        /// </summary>
        private static PhoneSession Start(string storage = null, params (string, string)[] env) =>
            new PhoneSession("002_MelletoTiZhi", "Melleto.TiZhi", storage, env);

        /// <summary>The question on the screen: the line above the first answer button.</summary>
        private static string Question(string screen)
        {
            // Lines are trimmed so that indentation in the screen text does not stop the exact
            // match against the bracketed Never button below.
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            // If no Never button is shown, IndexOf gives -1 and the index becomes -2, which
            // throws; callers only pass screens that show a question.
            return lines[lines.IndexOf("[" + Never + "]") - 1];
        }

        /// <summary>Starts a test and answers every question as told; returns the questions asked and the last screen.</summary>
        private static (List<string> Asked, string Screen) Run(PhoneSession p, string name, string gender, Func<string, string> answer)
        {
            // The form checks name and then gender: a missing one makes 开始测试 show a toast instead
            // of the first question, so both are filled before tapping.
            p.Send("type tbUser " + name);
            p.Send("tap " + gender);
            var screen = p.Send("tap 开始测试");
            var asked = new List<string>();
            // The loop ends on the first screen without a Never button, which is the result
            // screen; the chooser sees each question text and returns the label to tap.
            while (screen.Contains("[" + Never + "]"))
            {
                asked.Add(Question(screen));
                screen = p.Send("tap " + answer(asked.Last()));
            }
            return (asked, screen);
        }

        /// <summary>
        /// Returns the answer of the first pick whose text occurs in the question, else the
        /// default; for example, Answers(Never, ("瘀斑", Sometimes)) gives Sometimes for any question
        /// containing 瘀斑 and Never for every other question.
        /// </summary>
        private static Func<string, string> Answers(string otherwise, params (string Question, string Answer)[] picks) =>
            q => picks.Where(p => q.Contains(p.Question)).Select(p => p.Answer).FirstOrDefault() ?? otherwise;

        [Fact]
        public void Launch_shows_the_start_form_that_takes_input()
        {
            using (var p = Start())
            {
                // The pivot line marks the current page with angle brackets.
                Assert.Contains("pivot: <测试> | 历史 | 关于", p.Screen);
                Assert.Contains("textbox tbUser:", p.Screen);
                Assert.Contains("[开始测试]", p.Screen);
                Assert.Contains("未完成的测试", p.Screen);
                Assert.Contains("textbox tbUser: 张三", p.Send("type tbUser 张三"));
                var s = p.Send("tap 男");
                Assert.Contains("(x) 男", s);
                // Gender is a radio pair: tapping 女 after 男 clears 男, which then shows as "( ) 男".
                Assert.Contains("(x) 女", p.Send("tap 女"));
                Assert.Contains("( ) 男", p.Screen);
            }
        }

        [Fact]
        public void Launch_keeps_the_data_of_earlier_runs()
        {
            string storage;
            using (var p = Start())
            {
                storage = p.Storage;
                p.Send("type tbUser 王五");
                p.Send("tap 男");
                p.Send("tap 开始测试");
                // One answer is saved before back; back then ends the process, and Exited waits up
                // to ten seconds for that.
                p.Send("tap " + Never);
                p.Send("back");
                Assert.True(p.Exited);
            }
            // A new process on the same storage folder must still list the earlier name, so the
            // unfinished test outlived the exit.
            using (var p = Start(storage))
                Assert.Contains("王五", p.Screen);
        }

        [Fact]
        public void Start_asks_for_name_and_gender_then_shows_the_first_question()
        {
            using (var p = Start())
            {
                Assert.Contains("toast: 请输入姓名", p.Send("tap 开始测试"));
                p.Send("type tbUser 张三");
                Assert.Contains("toast: 请选择性别", p.Send("tap 开始测试"));
                p.Send("tap 女");
                var s = p.Send("tap 开始测试");
                Assert.Equal("您精力充沛吗？", Question(s));
                Assert.DoesNotContain("[开始测试]", s);
            }
        }

        [Fact]
        public void Answers_run_through_the_gender_filtered_questions_to_the_result()
        {
            using (var p = Start())
            {
                var (asked, screen) = Run(p, "张三", "男", q => Sometimes);
                // The male set has 18 questions, including the 阴囊 one and not the 带下 one; the
                // female run below checks the reverse.
                Assert.Equal(18, asked.Count);
                Assert.Contains(asked, q => q.Contains("阴囊"));
                Assert.DoesNotContain(asked, q => q.Contains("带下"));
                Assert.Contains("您的体质是：", screen);
                Assert.Contains("[特征]", screen);
                // The header 未完成的测试 does not end in a newline, so only a line ending in 未完成 would
                // fail this check.
                Assert.DoesNotContain("未完成\n", p.Send("tap 重新测试"));
            }
            using (var p = Start())
            {
                var (asked, _) = Run(p, "李四", "女", q => Sometimes);
                Assert.Contains(asked, q => q.Contains("带下"));
                Assert.DoesNotContain(asked, q => q.Contains("阴囊"));
            }
        }

        [Fact]
        public void Result_first_type_at_40_is_main_and_the_others_are_addons()
        {
            using (var p = Start())
            {
                // All "always": every type but the balanced one scores 100; reversed, the balanced one scores 25.
                var (_, screen) = Run(p, "张三", "男", q => Always);
                // The first type in listing order with 40 or more is the main one; every later
                // type at 40 or more is listed under 兼有.
                Assert.Contains("气虚质\n", screen);
                Assert.Contains("（兼有 阳虚质，阴虚质，痰湿质，湿热质，血瘀质，气郁质，特禀质）", screen);
                Assert.DoesNotContain("平和质", screen);
            }
        }

        [Fact]
        public void Result_good_type_only_at_60_and_only_when_no_other_is_main()
        {
            using (var p = Start())
            {
                // All "never": reversed answers give the balanced type 75; a 30..39 type is an addon only.
                var (_, screen) = Run(p, "甲", "男", Answers(Never, ("身体沉重", Seldom), ("腹部肥满", Sometimes)));
                Assert.Contains("平和质\n", screen);
                Assert.Contains("（兼有 痰湿质）", screen);
                p.Send("tap 重新测试");
                // A type at 50 replaces the balanced one.
                (_, screen) = Run(p, "乙", "男", Answers(Never, ("瘀斑", Sometimes), ("口唇", Sometimes)));
                Assert.Contains("血瘀质\n", screen);
                Assert.DoesNotContain("平和质", screen);
                Assert.DoesNotContain("兼有", screen);
                p.Send("tap 重新测试");
                // The balanced type at 56 is not chosen.
                (_, screen) = Run(p, "丙", "男", Answers(Never, ("疲乏", Seldom), ("手脚发凉", Seldom), ("闷闷不乐", Seldom)));
                Assert.DoesNotContain("平和质", screen);
                Assert.DoesNotContain("兼有", screen);
            }
        }

        [Fact]
        public void Feature_and_health_popups_close_on_back()
        {
            using (var p = Start())
            {
                Run(p, "张三", "男", q => Always);
                var s = p.Send("tap 特征");
                // The popup title and its first feature line follow "popup:" as indented lines, so
                // this match spans the line breaks.
                Assert.Contains("popup:\n  气虚质特征\n  容易疲乏", s);
                Assert.Contains("以上是该体质的常见特征", s);
                // back closes the popup and leaves the result screen showing instead of leaving
                // the app.
                s = p.Send("back");
                Assert.DoesNotContain("popup:", s);
                Assert.Contains("您的体质是：", s);
                s = p.Send("tap 养生");
                Assert.Contains("气虚质养生", s);
                Assert.Contains("以上养生建议仅供参考", s);
            }
        }

        [Fact]
        public void History_lists_newest_first_and_opens_a_result()
        {
            using (var p = Start())
            {
                Run(p, "老张", "男", q => Always);
                p.Send("tap 重新测试");
                Run(p, "小李", "女", q => Never);
                var s = p.Send("tap 历史");
                // The later run, 小李, must appear above 老张.
                Assert.True(s.IndexOf("小李", StringComparison.Ordinal) < s.IndexOf("老张", StringComparison.Ordinal));
                // Tapping a finished history entry switches back to the 测试 pivot and shows that
                // entry's stored result.
                s = p.Send("tap 老张");
                Assert.Contains("pivot: <测试>", s);
                Assert.Contains("气虚质\n", s);
            }
        }

        [Fact]
        public void Resume_continues_after_the_last_saved_answer()
        {
            string storage;
            using (var p = Start())
            {
                storage = p.Storage;
                p.Send("type tbUser 赵六");
                p.Send("tap 男");
                p.Send("tap 开始测试");
                p.Send("tap " + Never);
                p.Send("tap " + Never);
                // 赵六 leaves with two saved answers, while 钱七 below is started but leaves with
                // none.
                p.Send("back");
            }
            using (var p = Start(storage))
            {
                p.Send("type tbUser 钱七");
                p.Send("tap 男");
                p.Send("tap 开始测试");
                p.Send("back");
            }
            using (var p = Start(storage))
            {
                // Tapping the unfinished entry resumes at the question after the two saved
                // answers.
                Assert.Equal("您容易气短（呼吸短促，接不上气）吗？", Question(p.Send("tap 赵六")));
            }
            using (var p = Start(storage))
            {
                // A test left before its first answer starts at the first question.
                Assert.Equal("您精力充沛吗？", Question(p.Send("tap 钱七")));
            }
        }

        [Fact]
        public void Start_new_resets_the_form()
        {
            using (var p = Start())
            {
                Run(p, "张三", "女", q => Sometimes);
                var s = p.Send("tap 重新测试");
                // Replace turns an empty box printed without a trailing space into the same form
                // as one printed with it, so either rendering passes.
                Assert.Contains("textbox tbUser: \n", s.Replace("tbUser:\n", "tbUser: \n"));
                Assert.Contains("( ) 男", s);
                Assert.Contains("( ) 女", s);
                Assert.Contains("[开始测试]", s);
                Assert.DoesNotContain("您的体质是：", s);
            }
        }

        [Fact]
        public void Language_zh_TW_reads_the_zh_TW_texts()
        {
            // Both LANG and LC_ALL are set for the app process; the labels tapped below stay in
            // simplified form, while the about text and the question come out in traditional
            // characters.
            using (var p = Start(null, ("LANG", "zh_TW.UTF-8"), ("LC_ALL", "zh_TW.UTF-8")))
            {
                Assert.Contains("平和質，氣虛質", p.Send("tap 关于"));
                p.Send("tap 测试");
                p.Send("type tbUser 張三");
                p.Send("tap 男");
                Assert.Equal("您精力充沛嗎？", Question(p.Send("tap 开始测试")));
            }
        }

        [Fact]
        public void About_lists_all_types()
        {
            using (var p = Start())
            {
                var s = p.Send("tap 关于");
                Assert.Contains("pivot: 测试 | 历史 | <关于>", s);
                Assert.Contains("平和质，气虚质，阳虚质，阴虚质，痰湿质，湿热质，血瘀质，气郁质，特禀质", s);
                Assert.Contains("测试结果仅供参考", s);
            }
        }

        [Fact]
        public void Activated_app_shows_its_data_again()
        {
            using (var p = Start())
            {
                Run(p, "张三", "男", q => Always);
                // After resume is sent, the result screen and the history must still show the
                // finished test.
                var s = p.Send("resume");
                Assert.Contains("气虚质\n", s);
                Assert.Contains("张三", p.Send("tap 历史"));
            }
        }
    }
}
