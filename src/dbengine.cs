using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;


namespace dbengine
{
	/// <summary>
	/// The namespace identifies this service's messages in its WSDL; clients generated against it
	/// depend on this value.
	/// </summary>
	[WebService(Namespace="http://webservices.example/deptdb/webservices/")]
	public class dbengine : System.Web.Services.WebService
	{
		/// <summary>
		/// A single connection is opened and closed around each query below, so it is never left
		/// open between steps.
		/// </summary>
		SqlConnection dbConnection=new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["Deptdb"].ConnectionString);
		private System.ComponentModel.IContainer components = null;
		public dbengine()
		{
			//CODEGEN: This call is required by the ASP.NET Web Services Designer
			InitializeComponent();
		}

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
		}

		// Dispose of resources
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);		
		}
		#endregion
		[WebMethod]
		public string get_shortest_path(string start, string end)
		{
			DataTable dbTable;
			int rowIndex=0, totalRows=0;
			string shortest_path="", sqlCommand="";
			// Node numbers from the database index dist, prev and sorted_nodes directly, so they must
			// lie in 0..114. A larger number throws, and the catch turns that into an error
			// string.
			int num_nodes=115;
			Queue shortest_path_queue=new Queue();
            Queue temp_queue = new Queue();
			
			// if start and end are not null
			if(start!="" && end !="")
			{
				int[] dist=new int[num_nodes];
				int[] prev=new int[num_nodes];
				// sorted_nodes holds node numbers in sorted order, and sorted_dist holds their
				// distances at the same positions. Both are sized twice num_nodes, and only the
				// first num_nodes slots are filled here.
				int[] sorted_nodes=new int[num_nodes*2];
				int[] sorted_dist=new int[num_nodes*2];
				int source, destination;
				int min;
				int count=0;
				int temp, i, j;

				// initialize the distances
				for(i=0;i<num_nodes;i++)
				{
					// 9999 marks an unreached node. A route longer than this can never relax a
					// distance.
					dist[i]=9999;
					prev[i]=-1;
					sorted_nodes[i]=i;
                    temp_queue.Enqueue(i);
				}
				
				try
				{
					// retrieve node_index for node-source name
					dbConnection.Open();
					sqlCommand="SELECT * FROM nodes WHERE node_name = @node_name";
					SqlDataAdapter myCommand=new SqlDataAdapter(sqlCommand,dbConnection);
					// A null name passes the check above and is sent as DBNull. That matches no
					// row, so Rows[0] throws and the catch returns an error.
					myCommand.SelectCommand.Parameters.Add("@node_name", SqlDbType.NVarChar).Value=(object)start ?? DBNull.Value;
					DataSet ds=new DataSet();
					myCommand.Fill(ds, "prog");
					dbTable=ds.Tables["prog"];
					rowIndex=0;
					totalRows=dbTable.Rows.Count;
					source=int.Parse(dbTable.Rows[rowIndex]["node"].ToString());
					dist[source]=0;
					dbConnection.Close();

					// retrieve node_index for node-destination name
					dbConnection.Open();
					sqlCommand="SELECT * FROM nodes WHERE node_name = @node_name";
					SqlDataAdapter myCommand1=new SqlDataAdapter(sqlCommand,dbConnection);
					myCommand1.SelectCommand.Parameters.Add("@node_name", SqlDbType.NVarChar).Value=(object)end ?? DBNull.Value;
					// Clear empties the rows so this Fill reuses the "prog" table instead of
					// appending to the source lookup.
					ds.Clear();
					myCommand1.Fill(ds, "prog");
					dbTable=ds.Tables["prog"];
					rowIndex=0;
					totalRows=dbTable.Rows.Count;
					destination=int.Parse(dbTable.Rows[rowIndex]["node"].ToString());
					dbConnection.Close();

					// These distances follow their nodes through every swap, so they are indexed
					// by sorted position, not by node number.
					for(i=0;i<=dist.GetUpperBound(0);i++)
						sorted_dist[i]=dist[i];

					while(temp_queue.Count!=0)
					{
						count=count+1;

						// sort the nodes by dist
						for (i=count;i<num_nodes;i++)
						{
							for(j=count;j<num_nodes-1;j++)
							{
								if(sorted_dist[j]>sorted_dist[j+1])
								{
									temp=sorted_dist[j+1];
									sorted_dist[j+1]=sorted_dist[j];
									sorted_dist[j]=temp;
									temp=sorted_nodes[j+1];
									sorted_nodes[j+1]=sorted_nodes[j];
									sorted_nodes[j]=temp;
								}
							}
						}

						// pick the node with lowest dist
						min=sorted_nodes[count];
						// the nearest node left is unreached (9999), so no route leads to the end
						if(sorted_dist[count]==9999)
							return "";
				
						// see if we have reached destination node
						if(min==destination)
						{
							// The path is rebuilt from prev, walking back from the destination.
							// The returned list therefore runs end first, e.g. "7,3,0" for a route
							// 0->3->7.
							shortest_path_queue.Clear();
							destination=min;

							// loop till destination is not reached
							while(destination!=-1)
							{
								// The Contains check ends the walk if prev links loop, so no node
								// appears twice.
								if(shortest_path_queue.Contains(destination))
									break;
								shortest_path_queue.Enqueue(destination);
								destination=prev[destination];
							}

							// form the shortest path
							shortest_path="";
							string comma="";
							while(shortest_path_queue.Count!=0)
							{
								shortest_path=shortest_path+comma+shortest_path_queue.Dequeue();
								comma=",";
							}
							// return shortest path
							return shortest_path;
						}

						// else continue with the process
						if(!shortest_path_queue.Contains(min))
							shortest_path_queue.Enqueue(min);

						// remove the element from temp queue
                        while (temp_queue.Count != 0)
                            temp_queue.Dequeue();

						// cache the elements inside the temp queue
						// ignore a node when it is the node whose adjacent nodes need to be updated
						// as it will update it's own distance which needs to be zero
						for(i=1;i<num_nodes;i++)
						{
							if(i==min)
								continue;
                            temp_queue.Enqueue(i);
						}

						// retrieve the adjacent edges
						sqlCommand="SELECT * FROM edges WHERE start_node = "+min;
						dbConnection.Open();
						SqlDataAdapter myCommand2=new SqlDataAdapter(sqlCommand,dbConnection);
						ds.Clear();
						myCommand2.Fill(ds, "prog");
						dbConnection.Close();
						dbTable=ds.Tables["prog"];
						rowIndex=0;
						totalRows=dbTable.Rows.Count;

						// cycle the result set
						int end_pos=0, min_pos=0;
						while(rowIndex<totalRows)
						{
							int ftemp;
							ftemp=1;
							if(ftemp<num_nodes)
							{
								// This finds the sorted position of end_node, because sorted_dist
								// must be addressed by position.
								while(sorted_nodes[ftemp]!=int.Parse(dbTable.Rows[rowIndex]["end_node"].ToString()) && ftemp<num_nodes)
									ftemp++;
							}
							end_pos=ftemp;
						
							// find the distance of current node in the dist
							ftemp=1;
							while(sorted_nodes[ftemp]!=min)
								ftemp++;
							min_pos=ftemp;

							// ignore the node if node is same as prev of min node
							if(prev[min]==int.Parse(dbTable.Rows[rowIndex]["end_node"].ToString()))
								rowIndex=rowIndex+1;
							else
							{
								// check for the minimum
								if(sorted_dist[end_pos]>sorted_dist[min_pos]+int.Parse(dbTable.Rows[rowIndex]["weight"].ToString()))
								{
									sorted_dist[end_pos]=sorted_dist[min_pos]+int.Parse(dbTable.Rows[rowIndex]["weight"].ToString());
									// prev is indexed by node number, unlike sorted_dist.
									prev[int.Parse(dbTable.Rows[rowIndex]["end_node"].ToString())]=min;
								}
								rowIndex=rowIndex+1;
							}
						}
					}
				}
				catch(Exception)
				{
					// Errors are returned as text rather than thrown, so callers always receive a
					// string. It names the command, not the exception.
					dbConnection.Close();
					return "Can't Execute Command: "+sqlCommand;
				}

			}
			// This is reached only when start or end is empty.
			return "Failure: Input Parameter Null";

		}

	}
}
