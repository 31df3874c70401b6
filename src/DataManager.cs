/*
 * Reads an XML design from the Resources folder under Application.dataPath and builds a Project
 * from it, returned through the ref parameter. Only reading and XML parsing are guarded; on
 * failure UIManager.FileLoaded is cleared and the project is left as passed in. The environment
 * element picks the project type, which creates the Project, and the later blocks append yarns,
 * sort bars into front, pile and back lists, and rebuild the chain link list with its courses.
 * Nearly every value is read by attribute position rather than name, so attribute order in the
 * file is part of the format.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Xml;

using DoubleRaschel;

public class DataManager
{
    /// <summary>
    /// Exceptions from the parsing steps after the try block, such as a missing node or a failed
    /// int.Parse, are not caught here and reach the caller.
    /// </summary>
    public static void LoadData(ref Project project, string fileName)
    {
        var xmlDoc = new XmlDocument();
        try
        {
            // The path is built by plain concatenation, so fileName must carry any extension and
            // subfolder itself.
            string xmlText = File.ReadAllText(Application.dataPath + "/Resources/" + fileName);
            xmlDoc.LoadXml(xmlText);
        }
        catch
        {
            // The file could not be read, which later makes UIManager show the popup instead of
            // the simulation UI.
            UIManager.FileLoaded = false;
            return;
        }

        {
            // Only the first environment element is used, and each setting sits in the first
            // attribute of its child element.
            var environmentNode = xmlDoc.GetElementsByTagName("environment")[0];

            string projectType = environmentNode.SelectSingleNode("Project_type").Attributes[0].InnerText;
            // A type other than these three strings creates no new Project, so the assignments
            // below then work on whatever project the caller passed in.
            if (projectType == "Tricot")
            {
                project = new Project(ProjectType.ProjectTricot);
            }
            else if(projectType == "DoubleRaschel")
            {
                project = new Project(ProjectType.ProjectDoubleRaschel);
            }
            else if(projectType == "RaschelJacquard")
            {
                project = new Project(ProjectType.ProjectJacquard);
            }

            project.environment.course = int.Parse(environmentNode.SelectSingleNode("Course").Attributes[0].InnerText);
            project.environment.wpi = int.Parse(environmentNode.SelectSingleNode("WPI").Attributes[0].InnerText);
            project.environment.cpc = float.Parse(environmentNode.SelectSingleNode("CPC").Attributes[0].InnerText);
            project.environment.width = int.Parse(environmentNode.SelectSingleNode("Width").Attributes[0].InnerText);
        }

        {
            var yarnNode = xmlDoc.GetElementsByTagName("yarn");
            for (int i = 0; i < yarnNode.Count; i++)
            {
                Yarn yarn = new Yarn();
                // RGB attributes are read in reverse: the first goes to b and the third to r, so a
                // file must list them blue, green, red.
                var yarnColor = yarnNode[i].SelectSingleNode("yarncolor").SelectSingleNode("RGB");
                yarn.r = int.Parse(yarnColor.Attributes[2].InnerText);
                yarn.g = int.Parse(yarnColor.Attributes[1].InnerText);
                yarn.b = int.Parse(yarnColor.Attributes[0].InnerText);
                yarn.transparency = float.Parse(yarnNode[i].SelectSingleNode("transparency").InnerText);
                yarn.thickness = int.Parse(yarnNode[i].SelectSingleNode("thickness").InnerText);
                yarn.filaments = int.Parse(yarnNode[i].SelectSingleNode("filaments").InnerText);
                yarn.contraction = int.Parse(yarnNode[i].SelectSingleNode("contraction").InnerText);
                yarn.reflection = float.Parse(yarnNode[i].SelectSingleNode("reflection").InnerText);
                yarn.Set_YarnMaterial(yarnNode[i].SelectSingleNode("material").InnerText);
                yarn.Set_YarnType(yarnNode[i].SelectSingleNode("type").InnerText);

                // Yarns are appended in file order to the list of the Project created above.
                project.yarns.yarnList.Add(yarn);
            }
        }

        {
            // The three children of bar_info are taken by position as front, pile and back, each
            // value from its second attribute.
            var guidebarNode = xmlDoc.GetElementsByTagName("guidebar")[0].SelectSingleNode("bar_info");
            project.guidebar.complete_needle_front = int.Parse(guidebarNode.ChildNodes[0].Attributes[1].InnerText);
            project.guidebar.complete_needle_pile = int.Parse(guidebarNode.ChildNodes[1].Attributes[1].InnerText);
            project.guidebar.complete_needle_back = int.Parse(guidebarNode.ChildNodes[2].Attributes[1].InnerText);

            // Every bar element in the document is read, not only those inside the first guidebar
            // element.
            var barNode = xmlDoc.GetElementsByTagName("bar");
            for (int i = 0; i < barNode.Count; i++)
            {
                Bar bar = new Bar();
                var threadNode = barNode[i].SelectSingleNode("threading");
                // Every bar gets BarTricot whatever the project type read above.
                bar.type = BarType.BarTricot;
                // Threading attributes 0, 1 and 3 are used; the third attribute is skipped.
                bar.xStart = int.Parse(threadNode.Attributes[0].InnerText);
                bar.chainlink = int.Parse(threadNode.Attributes[1].InnerText);
                bar.count = int.Parse(threadNode.Attributes[3].InnerText);

                var inoutNode = threadNode.SelectNodes("inout");
                for (int j = 0; j < inoutNode.Count; j++)
                {
                    Threading thread = new Threading();
                    
                    // Each inout entry needs four attributes in the order type, count, yarn index,
                    // transparent; bool.Parse accepts only true or false, ignoring case.
                    thread.type = bool.Parse(inoutNode[j].Attributes[0].InnerText);
                    thread.count = int.Parse(inoutNode[j].Attributes[1].InnerText);
                    thread.yarnIndex = int.Parse(inoutNode[j].Attributes[2].InnerText);
                    thread.transparent = bool.Parse(inoutNode[j].Attributes[3].InnerText);
                    bar.threadingList.Add(thread);
                }

                // Face comes from the bar's third attribute and index from its second, and the
                // face decides which of the three lists receives the bar.
                bar.SetBarFace(barNode[i].Attributes[2].InnerText);
                bar.index = int.Parse(barNode[i].Attributes[1].InnerText);

                // A bar whose face is none of the three cases is read but not stored anywhere.
                switch(bar.face)
                {
                case BarFace.FaceFront:
                    project.guidebar.frontbarList.Add(bar);
                    break;
                case BarFace.FacePile:
                    project.guidebar.pilebarList.Add(bar);
                    break;
                case BarFace.FaceBack:
                    project.guidebar.backbarList.Add(bar);
                    break;
                }
            }
        }

        {
            var chainlinkNode = xmlDoc.GetElementsByTagName("chainlinks")[0];

            // The chain link count and course count are the first two attributes, stored as read
            // and not checked against the number of chainlink children.
            project.chainlinks.chainlinkCount = int.Parse(chainlinkNode.Attributes[0].InnerText);
            project.chainlinks.courseCount = int.Parse(chainlinkNode.Attributes[1].InnerText);
            // The list is replaced rather than appended to.
            project.chainlinks.list_Chainlink = new List<Chainlink>();

            var linkNode = chainlinkNode.SelectNodes("chainlink");
            for (int i = 0; i < linkNode.Count; i++)
            {
                Chainlink chainlink = new Chainlink();
                chainlink.index = int.Parse(linkNode[i].Attributes[0].InnerText);
                chainlink.autocalc = int.Parse(linkNode[i].Attributes[1].InnerText);
                chainlink.courseList = new List<Course>();

                var courseNode = linkNode[i].SelectSingleNode("courses").SelectNodes("course");
                for(int j = 0; j < courseNode.Count; j++)
                {
                    Course course = new Course();
                    course.isLoop = bool.Parse(courseNode[j].Attributes[0].InnerText);
                    course.isSharding = bool.Parse(courseNode[j].Attributes[1].InnerText);
                    course.isForce = bool.Parse(courseNode[j].Attributes[2].InnerText);
                    course.isRaise = bool.Parse(courseNode[j].Attributes[3].InnerText);
                    // Run-in is read from position 6, and y, x1, x2 are read backwards from
                    // positions 9, 8, 7.
                    course.defmmrack = int.Parse(courseNode[j].Attributes[4].InnerText);
                    course.mmarack = int.Parse(courseNode[j].Attributes[5].InnerText);
                    course.runin = int.Parse(courseNode[j].Attributes[6].InnerText);
                    course.y = int.Parse(courseNode[j].Attributes[9].InnerText);
                    course.x1 = int.Parse(courseNode[j].Attributes[8].InnerText);
                    course.x2 = int.Parse(courseNode[j].Attributes[7].InnerText);
                    chainlink.courseList.Add(course);
                }

                project.chainlinks.list_Chainlink.Add(chainlink);
            }
        }
    }
}
